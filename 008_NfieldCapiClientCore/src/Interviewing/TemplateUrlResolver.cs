/*
 * Maps a file name to interview-content URLs by probing the file system through IFileAccess, under
 * folders from IPathProvider. Each device rule yields a variant name, and variants are tried in
 * rule order. The single-result methods return the first existing path; the All methods return
 * every existing variant. Theme folders are searched before the template folder, and the default
 * template has separate script and content folders. Found paths become URLs through
 * ConvertInterviewContentPathToUrl.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    using TordeRia;
    using TordeRia.DependencyInjection;

    using Utilities;

    [Binding(typeof(ITemplateUrlResolver), Behavior = BindingBehavior.Singleton)]
    class TemplateUrlResolver : ITemplateUrlResolver
    {
        private readonly IPathProvider _pathProvider;
        private readonly IFileAccess _fileAccess;

        public TemplateUrlResolver(IFileAccess fileAccess, IPathProvider pathProvider)
        {
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            _pathProvider = pathProvider;
            _fileAccess = fileAccess;
        }

        public string LocateMostSpecificFileInThemeOrTemplate(string domain, string templateName, string themeName, string fileName, IEnumerable<string> deviceRules )
        {
            // Materialised once because both the theme query and the template query enumerate the
            // rules.
            var deviceRuleList = deviceRules.ToList();
            // A theme is only searched when both template and theme names are given; a theme name
            // without a template yields null.
            if (!string.IsNullOrEmpty(templateName) && !string.IsNullOrEmpty(themeName))
            {
                var themeScripts = (from device in deviceRuleList
                                    select BuildRuleBasedFileName(fileName, device) into file 
                                    select Path.Combine(_pathProvider.ThemeContentPath(domain, templateName, themeName), file) into p 
                                    where _fileAccess.FileExists(p) 
                                    select p).FirstOrDefault();

                // A theme hit returns at once. Otherwise the search falls back to the template
                // folder with the same rule order.
                if (!string.IsNullOrEmpty(themeScripts))
                {
                    var script = _pathProvider.ConvertInterviewContentPathToUrl(themeScripts);
                    return script;
                }
            }

            // With no template name, or no existing variant, the result is null.
            if (!string.IsNullOrEmpty(templateName))
            {
                return
                    (from device in deviceRuleList
                     select BuildRuleBasedFileName(fileName, device)
                     into file
                     select Path.Combine(_pathProvider.TemplateContentPath(domain, templateName), file)
                     into p
                     where _fileAccess.FileExists(p)
                     select _pathProvider.ConvertInterviewContentPathToUrl(p)).FirstOrDefault();
            }

            return null;
        }

        public string LocateScriptInDefaultTemplate(string fileName, IEnumerable<string> deviceRules)
        {
            return
                (from device in deviceRules.ToList()
                 select BuildRuleBasedFileName(fileName, device)
                 into file
                 select Path.Combine(_pathProvider.DefaultScriptsPath, file)
                 into p
                 where _fileAccess.FileExists(p)
                 select _pathProvider.ConvertInterviewContentPathToUrl(p)).FirstOrDefault();
        }

        /// <summary>
        /// Inserts the rule between name and extension: "page.css" with rule "tablet" gives
        /// "page.tablet.css", and "app" with "phone" gives "app.phone". A null or empty rule leaves
        /// the name unchanged. When a rule is applied, any directory part of fileName is dropped,
        /// because only the bare name and extension are kept.
        /// </summary>
        private static string BuildRuleBasedFileName(string fileName, string rule)
        {
            if (string.IsNullOrEmpty(rule))
            {
                return fileName;
            }

            var extension = Path.GetExtension(fileName);
            var name = Path.GetFileNameWithoutExtension(fileName);

            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}{2}", name, rule, extension);
        }

        public string LocateContentInDefaultTemplate(string fileName)
        {
            // No device rules apply here; only the exact name is probed.
            var path = Path.Combine(_pathProvider.DefaultContentPath, fileName);
            if (!_fileAccess.FileExists(path))
            {
                return null;
            }

            return _pathProvider.ConvertInterviewContentPathToUrl(path);
        }

        public IEnumerable<string> LocateAllContentInDefaultTemplate(string fileName, IEnumerable<string> deviceRules)
        {
            // The rules are copied now, but the query is deferred. File existence is checked when
            // the caller enumerates, and checked again on each new enumeration.
            return (from device in deviceRules.ToList()
                    select BuildRuleBasedFileName(fileName, device) into file
                    select Path.Combine(_pathProvider.DefaultContentPath, file) into p
                    where _fileAccess.FileExists(p)
                    select _pathProvider.ConvertInterviewContentPathToUrl(p));
        }

        /// <summary>
        /// An iterator, so nothing runs, not even the ToList of deviceRules, until enumeration
        /// starts. Theme matches come first, then template matches. A variant that exists in both
        /// folders is returned twice, once per folder.
        /// </summary>
        public IEnumerable<string> LocateAllFilesInThemeOrTemplate(string domain, string templateName, string themeName, string fileName, IEnumerable<string> deviceRules)
        {
                var devices = deviceRules.ToList();

            if (!string.IsNullOrEmpty(templateName) && !string.IsNullOrEmpty(themeName))
            {
                var themeContentPath = _pathProvider.ThemeContentPath(domain, templateName, themeName);
                foreach (var file in from device in devices
                                     select BuildRuleBasedFileName(fileName, device) into file 
                                     select Path.Combine(themeContentPath, file) into p 
                                     where _fileAccess.FileExists(p) 
                                     select p)
                {
                    yield return _pathProvider.ConvertInterviewContentPathToUrl(file);
                }
            }

            if (!string.IsNullOrEmpty(templateName))
            {
                var templateContentPath = _pathProvider.TemplateContentPath(domain, templateName);

                foreach (var path in from device in devices
                                     select BuildRuleBasedFileName(fileName, device)
                                     into file
                                     select Path.Combine(templateContentPath, file)
                                     into p
                                     where _fileAccess.FileExists(p)
                                     select p)
                {
                    yield return _pathProvider.ConvertInterviewContentPathToUrl(path);
                }
            }
        }
    }
}
