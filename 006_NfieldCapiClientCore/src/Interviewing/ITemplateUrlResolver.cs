/*
 * Contract for locating files by name, either in a domain's theme or template or in a default
 * template. Most lookups also take device rule strings, and some return one location while others
 * return every match.
 */
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Interviewing
{
    public interface ITemplateUrlResolver
    {
        string LocateMostSpecificFileInThemeOrTemplate(string domain, string templateName, string themeName, string fileName, IEnumerable<string> deviceRules);
        string LocateScriptInDefaultTemplate(string fileName, IEnumerable<string> deviceRules);
        string LocateContentInDefaultTemplate(string fileName);
        IEnumerable<string> LocateAllContentInDefaultTemplate(string fileName, IEnumerable<string> deviceRules);
        IEnumerable<string> LocateAllFilesInThemeOrTemplate(string domain, string templateName,
            string themeName, string fileName, IEnumerable<string> deviceRules);
    }
}
