/*
 * Opens read-only streams for files under the path provider's root folder, given paths relative to
 * that root. Each request is combined with the root and refused unless its normalized full path
 * stays inside the root. The file name is then matched in its folder without regard to case, and a
 * missing file ends in a logged FileNotFoundException.
 */
using System;
using System.IO;
using System.Linq;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Repositories
{
    [Binding(typeof(IStaticInterviewContentRepository))]
    public class StaticInterviewContentRepository : IStaticInterviewContentRepository
    {
        private readonly IPathProvider _pathProvider;
        private readonly ILogger _log;

        public StaticInterviewContentRepository(ILogger log, IPathProvider pathProvider)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");

            _pathProvider = pathProvider;

            _log = log.ForContext(GetType());
        }

        /// <summary>
        /// The caller owns the returned FileStream and must dispose it. FileShare.Read lets other
        /// readers open the same file at the same time. If filePath is already rooted, Path.Combine
        /// returns it unchanged, and the containment check judges it as given.
        /// </summary>
        public Stream GetFile(string filePath)
        {
            var rootPath = _pathProvider.RootPath;
            filePath = Path.Combine(rootPath, filePath);

            // For example, with root /sd/content, the request ../other/x.png resolves to
            // /sd/other/x.png. That path lacks the /sd/content/ prefix, so it is refused with the
            // same exception type as a missing file.
            if (!IsWithinFolder(rootPath, filePath))
            {
                _log.WithCustomProperty("AbsiloutePath", filePath).Error("Failed getting file from sd card");
                throw new FileNotFoundException("File not found on SD Card", filePath);
            }

            var path = Path.GetDirectoryName(filePath);
            var fileName = Path.GetFileName(filePath);

            // We use case insensitive compare as we clean up the file refs in the survey
            var realFilePath = FindFileWithCorrectcase(path, fileName);

            if (File.Exists(realFilePath))
            {
                return new FileStream(realFilePath, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read);
            }

            _log.WithCustomProperty("AbsiloutePath", realFilePath).Error("Failed getting file from sd card");
            throw new FileNotFoundException("File not found on SD Card", realFilePath);
        }

        /// <summary>
        /// Both paths are normalized with Path.GetFullPath, and the file's path must start with the
        /// root plus one separator. A sibling folder such as /sd/content2 therefore fails the
        /// check, and so does the root folder itself. An empty folder counts as the current
        /// directory, and the comparison is ordinal and case-sensitive.
        /// </summary>
        private static bool IsWithinFolder(string folder, string filePath)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Given an existing folder, provides a correctly cased fileName. Ignores case if a exact 
        /// match does not exist. Does NOT check extensions.
        /// </summary>
        /// <returns>File NAME with corrected case. NOT the full path.</returns>
        private static string FindFileWithCorrectcase(string folder, string fileName)
        {
            var realFileName = fileName;
            if (Directory.Exists(folder) && !File.Exists(Path.Combine(folder, fileName)))
            {
                realFileName = Directory.EnumerateFiles(folder)
                    .Select(Path.GetFileName)
                    .FirstOrDefault(file => StringComparer.OrdinalIgnoreCase.Equals(file, fileName)) ?? fileName;
            }

            return Path.Combine(folder, realFileName);
        }
    }
}
