/*
 * Finds interview content files on disk for a domain's template and theme and turns the found
 * paths into URLs through the path provider. The single-file lookups check the theme folder before
 * the template folder. Within each folder, they try the ".capi" variant of the file name before
 * the plain name, and they return the first file that exists or null. LocateAllContentFiles
 * instead returns every existing candidate from the default, template and theme folders, from
 * least to most specific.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Utilities;
using static System.FormattableString;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(ITemplateUrlResolver), Behavior = BindingBehavior.Transient)]
    internal class TemplateUrlResolver : ITemplateUrlResolver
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

        public string LocateFileInThemeOrTemplate(string domain,
            string templateName,
            string themeName,
            string fileName)
        {
            // A theme folder needs both names. If neither theme candidate exists, the search falls
            // through to the template folder.
            if (!templateName.IsNullOrEmpty() && !themeName.IsNullOrEmpty())
            {
                var capiThemeContentPath = GenerateMostSpecificFirstFilePaths(_pathProvider.ThemeContentPath(domain, templateName, themeName),
                    fileName);

                var existingFile = capiThemeContentPath.FirstOrDefault(i => _fileAccess.FileExists(i));
                if (existingFile != null)
                {
                    return _pathProvider.ConvertInterviewContentPathToUrl(existingFile);
                }
            }

            // Without a template name the result is null, even when a theme name is given. The
            // default content folder is never searched here.
            if (!string.IsNullOrEmpty(templateName))
            {
                var capiTemplateContentPath = GenerateMostSpecificFirstFilePaths(_pathProvider.TemplateContentPath(domain, templateName),
                    fileName);
                var existingFile = capiTemplateContentPath.FirstOrDefault(i => _fileAccess.FileExists(i));
                if (existingFile == null) return null;

                return _pathProvider.ConvertInterviewContentPathToUrl(existingFile);
            }

            return null;
        }

        public string LocateScriptInDefaultTemplate(string fileName)
        {
            var capiDefaultScriptPath = GenerateMostSpecificFirstFilePaths(_pathProvider.DefaultScriptsPath, fileName);
            var existingFile = capiDefaultScriptPath.FirstOrDefault(i => _fileAccess.FileExists(i));
            if (existingFile == null) return null;

            return _pathProvider.ConvertInterviewContentPathToUrl(existingFile);
        }

        public IEnumerable<string> LocateAllContentFiles(string domain,
            string templateName,
            string themeName,
            string fileName)
        {
            // With both names set there are six candidates, in this order: default/x,
            // default/x.capi, template/x, template/x.capi, theme/x, theme/x.capi.
            var paths = GenerateFilePaths(_pathProvider.DefaultContentPath, fileName);

            if (!templateName.IsNullOrEmpty())
            {
                paths = paths.Concat(GenerateFilePaths(_pathProvider.TemplateContentPath(domain, templateName), fileName));
            }

            if (!templateName.IsNullOrEmpty() && !themeName.IsNullOrEmpty())
            {
                paths = paths.Concat(GenerateFilePaths(_pathProvider.ThemeContentPath(domain, templateName, themeName), fileName));
            }

            // Because the method is an iterator, nothing is built or checked until it is
            // enumerated. File existence is tested again on every enumeration.
            foreach (var capiPath in paths.Where(i => _fileAccess.FileExists(i)))
            {
                yield return _pathProvider.ConvertInterviewContentPathToUrl(capiPath);
            }
        }

        /// <summary>
        /// Lists the ".capi" variant first, so it wins over the plain file when both exist.
        /// </summary>
        private static IEnumerable<string> GenerateMostSpecificFirstFilePaths(string locationPath, string fileName)
        {
            return new[]
            {
                Path.Combine(locationPath, GenerateCapiSpecificFileName(fileName)),
                Path.Combine(locationPath, fileName),
            };
        }

        /// <summary>
        /// Lists the plain name first, the reverse of GenerateMostSpecificFirstFilePaths, so the
        /// ".capi" variant comes later in the result.
        /// </summary>
        private static IEnumerable<string> GenerateFilePaths(string locationPath, string fileName)
        {
            return new[]
            {
                Path.Combine(locationPath, fileName),
                Path.Combine(locationPath, GenerateCapiSpecificFileName(fileName)),
            };
        }

        /// <summary>
        /// The marker is inserted before the last extension only. "style.css" becomes
        /// "style.capi.css", "app.min.js" becomes "app.min.capi.js", and "readme" becomes
        /// "readme.capi".
        /// </summary>
        private static string GenerateCapiSpecificFileName(string fileName)
        {
            var extension = Path.GetExtension(fileName);
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            return Invariant($"{fileNameWithoutExtension}.capi{extension}");
        }
    }
}
