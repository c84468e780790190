/*
 * Lists the full file paths under a folder through IFileAccess and returns an empty list when the
 * folder is missing. ToList materializes the results, so later file changes do not alter a
 * returned list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TordeRia;

namespace Nfield.Capi.Client.Core.Utilities
{
    internal static class FileAccessExtensions
    {
        public static IEnumerable<string> GetCapturedMediaFileLocations(this IFileAccess fileAccess, string capturedMediaPath,
            string surveyId)
        {
            // Media for a survey lives in a subfolder named by its id, for example
            // capturedMediaPath/surveyId.
            var surveyMediaPath = System.IO.Path.Combine(capturedMediaPath, surveyId);
            var mediaFilePaths = fileAccess.FolderExists(surveyMediaPath)
                ? fileAccess.GetFiles(surveyMediaPath)
                : Enumerable.Empty<string>();

            return mediaFilePaths.ToList();
        }

        public static IEnumerable<string> GetLogFilesLocation(this IFileAccess fileAccess, string logsPath)
        {
            // Path.Combine with a single argument returns it unchanged, so this is simply
            // logsPath.
            var mediaFilePaths = System.IO.Path.Combine(logsPath);
            var result = fileAccess.FolderExists(mediaFilePaths)
                ? fileAccess.GetFiles(mediaFilePaths)
                : Enumerable.Empty<string>();

            return result.ToList();
        }
    }
}
