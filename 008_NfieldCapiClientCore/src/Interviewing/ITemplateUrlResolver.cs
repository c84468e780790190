using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Interviewing
{
    /// <summary>
    /// The single-result methods return one path, and the LocateAll methods return every match.
    /// Only LocateContentInDefaultTemplate takes no deviceRules.
    /// </summary>
    public interface ITemplateUrlResolver
    {
        string LocateMostSpecificFileInThemeOrTemplate(
            string domain,
            string templateName,
            string themeName,
            string fileName,
            IEnumerable<string> deviceRules );

        string LocateScriptInDefaultTemplate( string fileName, IEnumerable<string> deviceRules );

        string LocateContentInDefaultTemplate( string fileName );

        IEnumerable<string> LocateAllContentInDefaultTemplate( string fileName, IEnumerable<string> deviceRules );

        IEnumerable<string> LocateAllFilesInThemeOrTemplate(
            string domain,
            string templateName,
            string themeName,
            string fileName,
            IEnumerable<string> deviceRules );
    }
}
