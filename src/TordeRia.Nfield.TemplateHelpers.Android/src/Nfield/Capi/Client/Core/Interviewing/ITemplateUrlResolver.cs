/*
 * Locates files for a domain's template and theme: one file in the theme or template, a script in
 * the default template, or every matching content file.
 */
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Interviewing
{
    public interface ITemplateUrlResolver
    {
        string LocateFileInThemeOrTemplate(
            string domain,
            string templateName,
            string themeName,
            string fileName);

        string LocateScriptInDefaultTemplate(string fileName);

        IEnumerable<string> LocateAllContentFiles(
            string domain,
            string templateName,
            string themeName,
            string fileName);
    }
}
