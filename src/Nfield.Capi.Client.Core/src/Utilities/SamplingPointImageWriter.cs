/*
 * Handles sampling point images that arrive as numbered zip chunks per survey.
 * SaveSamplingPointImagesZip writes each chunk to a path derived from the survey id and chunk
 * number. UnzipSamplingPointImages opens the same paths for chunks 0 to numberOfChunks - 1,
 * extracts the images into a per-survey folder, writes a hash for each and deletes the chunk.
 * DeleteSamplingPointImageFiles removes images, their .md5 files, and the folder once it is empty.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Utilities
{
    [Binding(typeof(ISamplingPointImageWriter))]
    public class SamplingPointImageWriter : ISamplingPointImageWriter
    {
        private readonly IPathProvider _pathProvider;
        private readonly IFileHasher _fileHasher;
        private readonly IFileAccess _fileAccess;

        public SamplingPointImageWriter(IPathProvider pathProvider, IFileHasher fileHasher, IFileAccess fileAccess)
        {
            Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
            Ensure.ArgumentNotNull(fileHasher, nameof(fileHasher));
            Ensure.ArgumentNotNull(fileAccess, nameof(fileAccess));

            _pathProvider = pathProvider;
            _fileHasher = fileHasher;
            _fileAccess = fileAccess;
        }

        public void SaveSamplingPointImagesZip(
        string surveyId,
        byte[] data,
        int chunk)
        {
            var filePathResult = _pathProvider.DownloadSamplingPointImageZipPath(surveyId, chunk);

            _fileAccess.WriteFile(filePathResult, data);
        }

        /// <summary>
        /// Every chunk must be saved first. A missing chunk makes OpenRead throw, which stops the
        /// loop and leaves that chunk and all later ones unprocessed. A count of zero or less does
        /// nothing.
        /// </summary>
        public void UnzipSamplingPointImages(
            string surveyId,
            System.Collections.Generic.IEnumerable<SamplingPoint> samplingPointsWithImages,
            int numberOfChunks)
        {
            Ensure.ArgumentNotNull(samplingPointsWithImages, nameof(samplingPointsWithImages));
            for (var chunk = 0; chunk < numberOfChunks; chunk++)
            {
                var zipPath = _pathProvider.DownloadSamplingPointImageZipPath(surveyId, chunk);
                var unzipPath = Path.Combine(
                    _pathProvider.SamplingPointImagesPath,
                    surveyId);

                using (
                    var zip = ZipFile.OpenRead(zipPath))
                {
                    foreach(var samplingPoint in samplingPointsWithImages)
                    {
                        // Matches on the entry's file name, ignoring folders inside the zip. An
                        // image found in several chunks is extracted again each time.
                        var entry = zip.Entries.FirstOrDefault(e => e.Name.OrdinalEquals(samplingPoint.ImageName));

                        if (entry != null)
                        {
                            entry.ExtractToDirectory(unzipPath, true);
                            _fileHasher.WriteHash(Path.Combine(unzipPath, samplingPoint.ImageName), samplingPoint.ImageMD5);
                        }
                    }
                }
                // Runs after the using block has closed the archive.
                _fileAccess.DeleteFile(zipPath);
            }
        }

        public void DeleteSamplingPointImageFiles(string surveyId, System.Collections.Generic.IEnumerable<string> fileNames)
        {
            var imagePath = Path.Combine(_pathProvider.SamplingPointImagesPath, surveyId);
            var fileNamesInSurveyFolder = fileNames.Select(fileName => Path.Combine(imagePath, fileName));

            foreach (var fileName in fileNamesInSurveyFolder)
            {
                if (_fileAccess.FileExists(fileName))
                {
                    _fileAccess.DeleteFile(fileName);
                }

                var md5File = fileName + ".md5";
                if (_fileAccess.FileExists(md5File))
                {
                    _fileAccess.DeleteFile(md5File);
                }
            }

            // The folder is removed only when no files remain, so images of other sampling points
            // are kept.
            if (_fileAccess.FolderExists(imagePath) && !_fileAccess.GetFiles(imagePath).Any())
            {
                _fileAccess.DeleteFolder(imagePath, false);
            }
        }
    }
}
