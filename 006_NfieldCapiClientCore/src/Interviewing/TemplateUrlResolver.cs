/*
 * Turns a logical file name into URLs by probing the file system for device-specific variants
 * under a theme folder, a template folder or the default template folders. Each lookup tries the
 * rules in the caller's order, builds names with BuildRuleBasedFileName, keeps only paths that
 * exist and converts them through the path provider. The single-result methods stop at the first
 * hit, so rule order is priority order, while the plural methods return every existing variant.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(ITemplateUrlResolver), Behavior = BindingBehavior.Singleton)]
    class TemplateUrlResolver : ITemplateUrlResolver
    {
        private readonly IPathProvider _pathProvider;

        public TemplateUrlResolver(IPathProvider pathProvider)
        {
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");

            _pathProvider = pathProvider;
        }

        /// <summary>
        /// The theme lookup needs both a template name and a theme name, and it wins over the
        /// template; if no theme file exists, the search falls through to the template. Returns
        /// null when templateName is empty or no variant exists.
        /// </summary>
        public string LocateMostSpecificFileInThemeOrTemplate(string domain, string templateName, string themeName, string fileName, IEnumerable<string> deviceRules)
        {
            // Materialised once because the rules may be walked twice, first for the theme and
            // then for the template.
            var rules = deviceRules.ToList();

            if (!string.IsNullOrEmpty(templateName) && !string.IsNullOrEmpty(themeName))
            {
                var themeFile = rules
                    .Select(device => BuildRuleBasedFileName(fileName, device))
                    .Select(file => Path.Combine(_pathProvider.ThemeContentPath(domain, templateName, themeName), file))
                    .Where(File.Exists)
                    .FirstOrDefault();
                if (themeFile != null)
                {
                    return _pathProvider.ConvertToUrl(themeFile);
                }
            }

            if (!string.IsNullOrEmpty(templateName))
            {
                return rules
                    .Select(device => BuildRuleBasedFileName(fileName, device))
                    .Select(file => Path.Combine(_pathProvider.TemplateContentPath(domain, templateName), file))
                    .Where(File.Exists)
                    .Select(path => _pathProvider.ConvertToUrl(path))
                    .FirstOrDefault();
            }

            return null;
        }

        public string LocateScriptInDefaultTemplate(string fileName, IEnumerable<string> deviceRules)
        {
            var rules = deviceRules.ToList();
            return rules
                .Select(device => BuildRuleBasedFileName(fileName, device))
                .Select(file => Path.Combine(_pathProvider.DefaultScriptsPath, file))
                .Where(File.Exists)
                .Select(path => _pathProvider.ConvertToUrl(path))
                .FirstOrDefault();
        }

        /// <summary>
        /// With rule "tablet", "style.css" becomes "style.tablet.css". A null or empty rule keeps
        /// the name unchanged, so an empty rule placed last gives a plain-name fallback.
        /// </summary>
        private static string BuildRuleBasedFileName(string fileName, string rule)
        {
            if (string.IsNullOrEmpty(rule))
            {
                return fileName;
            }

            var extension = Path.GetExtension(fileName);
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}{2}", fileNameWithoutExtension, rule, extension);
        }

        /// <summary>
        /// Looks up the exact name only, with no device variants, and returns null if the file does
        /// not exist.
        /// </summary>
        public string LocateContentInDefaultTemplate(string fileName)
        {
            string path = Path.Combine(_pathProvider.DefaultContentPath, fileName);
            if (!File.Exists(path)) return null;

            return _pathProvider.ConvertToUrl(path);
        }

        /// <summary>
        /// Only the rule list is read eagerly. The existence checks run lazily, on each enumeration
        /// of the result, so files added or removed in between change the output.
        /// </summary>
        public IEnumerable<string> LocateAllContentInDefaultTemplate(string fileName, IEnumerable<string> deviceRules)
        {
            var rules = deviceRules.ToList();
            return rules
                .Select(device => BuildRuleBasedFileName(fileName, device))
                .Select(file => Path.Combine(_pathProvider.DefaultContentPath, file))
                .Where(File.Exists)
                .Select(path => _pathProvider.ConvertToUrl(path));
        }

        /// <summary>
        /// This is an iterator, so nothing here runs, not even reading deviceRules, until
        /// enumeration begins. Theme matches come first in rule order, then template matches, so a
        /// variant present in both folders yields two URLs.
        /// </summary>
        public IEnumerable<string> LocateAllFilesInThemeOrTemplate(string domain, string templateName, string themeName, string fileName, IEnumerable<string> deviceRules)
        {
            var rules = deviceRules.ToList();

            if (!string.IsNullOrEmpty(templateName) && !string.IsNullOrEmpty(themeName))
            {
                var themeContentPath = _pathProvider.ThemeContentPath(domain, templateName, themeName);
                var themeFile = rules
                    .Select(device => BuildRuleBasedFileName(fileName, device))
                    .Select(file => Path.Combine(themeContentPath, file))
                    .Where(File.Exists);
                foreach (var file in themeFile)
                {
                    yield return _pathProvider.ConvertToUrl(file);
                }
            }

            if (!string.IsNullOrEmpty(templateName))
            {
                var templateContentPath = _pathProvider.TemplateContentPath(domain, templateName);
                var templateFile = rules
                    .Select(device => BuildRuleBasedFileName(fileName, device))
                    .Select(file => Path.Combine(templateContentPath, file))
                    .Where(File.Exists);

                foreach (var file in templateFile)
                {
                    yield return _pathProvider.ConvertToUrl(file);
                }
            }
        }
    }
}
