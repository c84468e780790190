/*
 * Stores sampling point images that arrive as numbered zip chunks. Each chunk is saved to a
 * per-survey, per-chunk path, and the chunks are later unzipped into the survey's image folder. A
 * hash is recorded beside each extracted image, and images, their .md5 files and the emptied
 * folder can be removed later. File paths come from the path provider, and all file operations
 * except the zip reading go through the file access abstraction.
 */
namespace Nfield.Capi.Client.Core.Utilities
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Ionic.Zip;
    using TordeRia.DependencyInjection;
    using Nfield.Capi.Client.Core.ClientData;

    [Binding(typeof(ISamplingPointImageWriter))]
    public class SamplingPointImageWriter : ISamplingPointImageWriter
    {
        private readonly IPathProvider _pathProvider;
        private readonly IFileHasher _fileHasher;
        private readonly IFileAccess _fileAccess;

        public SamplingPointImageWriter(IPathProvider pathProvider, IFileHasher fileHasher, IFileAccess fileAccess)
        {
            TordeRia.Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            TordeRia.Ensure.ArgumentNotNull(fileHasher, "fileHasher");
            TordeRia.Ensure.ArgumentNotNull(fileAccess, "fileAccess");

            _pathProvider = pathProvider;
            _fileHasher = fileHasher;
            _fileAccess = fileAccess;
        }

        /// <summary>
        /// The chunk number is part of the path, so chunks must be saved under the same numbers, 0
        /// up to numberOfChunks - 1, that UnzipSamplingPointImages later reads.
        /// </summary>
        public void SaveSamplingPointImagesZip(string surveyId, byte[] data, int chunk)
        {
            string file = _pathProvider.DownloadSamplingPointImageZipPath(surveyId, chunk);
            _fileAccess.WriteFile(file, data);
        }

        /// <summary>
        /// Every sampling point is checked against every chunk, and only entries named exactly as a
        /// point's ImageName are extracted. Other entries are ignored. Existing files are
        /// overwritten, and each extracted image gets its hash written from the point's ImageMD5.
        /// </summary>
        public void UnzipSamplingPointImages(string surveyId, IEnumerable<SamplingPoint> samplingPointsWithImages, int numberOfChunks)
        {
            TordeRia.Ensure.ArgumentNotNull(samplingPointsWithImages, "samplingPointsWithImages");

            for (int i = 0; i < numberOfChunks; i++)
            {
                string file = _pathProvider.DownloadSamplingPointImageZipPath(surveyId, i);
                string targetDirectory = Path.Combine(_pathProvider.SamplingPointImagesPath, surveyId);

                using (ZipFile zipFile = ZipFile.Read(file))
                {
                    foreach (SamplingPoint samplingPoint in samplingPointsWithImages)
                    {
                        if (zipFile.ContainsEntry(samplingPoint.ImageName))
                        {
                            zipFile[samplingPoint.ImageName].Extract(targetDirectory, ExtractExistingFileAction.OverwriteSilently);
                            _fileHasher.WriteHash(Path.Combine(targetDirectory, samplingPoint.ImageName), samplingPoint.ImageMD5);
                        }
                    }
                }

                // The chunk is deleted after the using block has closed the zip, so the file is no
                // longer held open.
                _fileAccess.DeleteFile(file);
            }
        }

        public void DeleteSamplingPointImageFiles(string surveyId, IEnumerable<string> fileNames)
        {
            string imagePath = Path.Combine(_pathProvider.SamplingPointImagesPath, surveyId);

            foreach (string file in fileNames.Select(fileName => Path.Combine(imagePath, fileName)))
            {
                if (_fileAccess.FileExists(file))
                {
                    _fileAccess.DeleteFile(file);
                }

                var md5File = file + ".md5";
                if (_fileAccess.FileExists(md5File))
                {
                    _fileAccess.DeleteFile(md5File);
                }
            }

            // The image folder is removed only when no files remain in it, so images of other
            // sampling points are kept.
            if (_fileAccess.FolderExists(imagePath) && !_fileAccess.GetFiles(imagePath).Any())
            {
                _fileAccess.DeleteFolder(imagePath, false);
            }
        }
    }
}
