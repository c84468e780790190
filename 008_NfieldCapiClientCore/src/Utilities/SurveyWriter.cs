/*
 * Manages survey files on disk. A downloaded survey file is written into the temp folder with its
 * hash, then later moved with its .md5 file to the root or a chosen folder. Media arrive either as
 * numbered zip chunks, which are saved and then unpacked into a per-survey images folder, or as
 * loose files copied from a download temp area; each extracted or copied file gets its given hash
 * recorded. Media names are checked with IsInsideFolder so they cannot land outside the survey's
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Utilities
{
    [Binding(typeof(ISurveyWriter))]
    public class SurveyWriter : ISurveyWriter
    {
        private readonly IPathProvider _pathProvider;
        private readonly IFileHasher _fileHasher;
        private readonly IFileAccess _fileAccess;

        public SurveyWriter(IPathProvider pathProvider, IFileHasher fileHasher, IFileAccess fileAccess)
        {
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(fileHasher, "fileHasher");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");

            _pathProvider = pathProvider;
            _fileHasher = fileHasher;
            _fileAccess = fileAccess;
        }

        /// <summary>
        /// The md5 value passed in is handed to the hasher for the saved path; it is not computed
        /// here.
        /// </summary>
        public void SaveSurveyFile(string surveyId, byte[] data, string md5, string fileExtension)
        {
            string filePath = Path.Combine(_pathProvider.TempPath, surveyId + fileExtension);
            _fileAccess.WriteFile(filePath, data);
            _fileHasher.WriteHash(filePath, md5);
        }

        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "We only use languages that support it")]
        public void MoveSurveyFile(string surveyId, string fileExtension, string destinationPath = null)
        {
            if (string.IsNullOrEmpty(destinationPath))
            {
                destinationPath = _pathProvider.RootPath;
            }

            string sourceFile = Path.Combine(_pathProvider.TempPath, surveyId + fileExtension);
            string destinationFile = Path.Combine(destinationPath, surveyId + fileExtension);

            MoveFile(sourceFile, destinationFile);

            sourceFile = Path.Combine(_pathProvider.TempPath, surveyId + fileExtension + ".md5");
            destinationFile = Path.Combine(destinationPath, surveyId + fileExtension + ".md5");

            MoveFile(sourceFile, destinationFile);
        }

        /// <summary>
        /// Resolves the combined path and checks that it starts with the base folder plus a
        /// trailing separator. For base "C:\img\S1", the name "..\x.png" resolves to "C:\img\x.png"
        /// and is rejected. The added separator keeps "C:\img\S10\a.png" from passing for base
        /// "S1". A rooted name replaces the base in Path.Combine, so it must lie inside the folder
        /// on its own. The comparison is ordinal, so case differences count.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string fileName)
        {
            var basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(baseFolder, fileName));
            return fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }

        /// <summary>
        /// An existing target is deleted first so the move replaces it instead of colliding with
        /// it.
        /// </summary>
        private void MoveFile(string sourceFile, string destinationFile)
        {
            if (_fileAccess.FileExists(destinationFile))
            {
                _fileAccess.DeleteFile(destinationFile);
            }
            _fileAccess.MoveFile(sourceFile, destinationFile);
        }

        /// <summary>
        /// Removes the .qck file and its hash from the root, the survey's images folder, the
        /// download temp folder and the instructions files; files and the images folder that are
        /// absent are skipped.
        /// </summary>
        public void DeleteSurveyFiles(string surveyId)
        {
            string filePath = Path.Combine(_pathProvider.RootPath, surveyId + ".qck");
            if (_fileAccess.FileExists(filePath))
            {
                _fileAccess.DeleteFile(filePath);
            }

            filePath = Path.Combine(_pathProvider.RootPath, surveyId + ".qck.md5");
            if (_fileAccess.FileExists(filePath))
            {
                _fileAccess.DeleteFile(filePath);
            }

            string imagesPath = Path.Combine(_pathProvider.SurveyImagesPath, surveyId);
            if (_fileAccess.FolderExists(imagesPath))
            {
                _fileAccess.DeleteFolder(imagesPath, true);
            }

            DeleteSurveyTempFolder(surveyId);

            DeleteInstructionsFile(surveyId);
        }

        /// <summary>
        /// Writes one chunk to the zip path for that survey and chunk number, replacing any earlier
        /// file there.
        /// </summary>
        public void SaveSurveyMedia(string surveyId, byte[] data, int chunk)
        {
            using (var stream = new MemoryStream(data))
            {
                using (var writeStream = File.Open(_pathProvider.DownloadMediaZipPath(surveyId, chunk), FileMode.Create, System.IO.FileAccess.Write))
                {
                    writeStream.Write(stream.ToArray(), 0, (int)stream.Length);
                }
            }
        }

        /// <summary>
        /// Opens chunks 0 to numberOfChunks - 1 in turn, so zero chunks does nothing. From each
        /// chunk it extracts only listed files that the archive holds and that stay inside the
        /// images folder, overwrites older copies, and records each file's given hash. A file
        /// missing from one chunk is taken from whichever chunk has it.
        /// </summary>
        public void UnzipMedia(string surveyId, IEnumerable<FileWithHash> mediaToDownload, int numberOfChunks)
        {
            Ensure.ArgumentNotNull(mediaToDownload, "mediaToDownload");

            for (var chunkCounter = 0; chunkCounter < numberOfChunks; chunkCounter++)
            {
                var path = _pathProvider.DownloadMediaZipPath(surveyId, chunkCounter);
                var imagesPath = Path.Combine(_pathProvider.SurveyImagesPath, surveyId);

                using (var archive = ZipFile.Read(path))
                {
                    foreach (var file in mediaToDownload)
                    {
                        if (archive.ContainsEntry(file.FileName) && IsInsideFolder(imagesPath, file.FileName))
                        {
                            archive[file.FileName].Extract(imagesPath, ExtractExistingFileAction.OverwriteSilently);
                            _fileHasher.WriteHash(Path.Combine(imagesPath, file.FileName), file.Hash);
                        }
                    }
                }
                // The chunk zip is deleted only after the using block has closed the archive,
                // which would otherwise still hold the file open.
                File.Delete(path);
            }
        }

        /// <summary>
        /// Copies each listed file from the survey's download temp area into its images folder,
        /// creating the folder on first need and overwriting existing copies. Names that would
        /// resolve outside that folder are skipped.
        /// </summary>
        public void CopyMedia(string surveyId, IEnumerable<FileWithHash> mediaToDownload)
        {
            Ensure.ArgumentNotNull(mediaToDownload, "mediaToDownload");

            foreach (var file in mediaToDownload)
            {
                var sourcePath = _pathProvider.DownloadMediaTempPath(surveyId, file.FileName);
                var targetPath = Path.Combine(_pathProvider.SurveyImagesPath, surveyId);
                if (!IsInsideFolder(targetPath, file.FileName))
                {
                    continue;
                }
                if (!_fileAccess.FolderExists(targetPath))
                {
                    _fileAccess.CreateFolder(targetPath);
                }
                var fileName = Path.Combine(targetPath, file.FileName);
                _fileAccess.CopyFile(sourcePath, fileName, true);
                _fileHasher.WriteHash(fileName, file.Hash);
            }
        }

        /// <summary>
        /// Deletes each named file under path/surveyId together with its .md5 file, skipping names
        /// that would resolve outside that folder and files already gone.
        /// </summary>
        public void DeleteMediaFiles(string surveyId, IEnumerable<string> fileNames, string path)
        {
            var imagePath = Path.Combine(path, surveyId);
            var fileNamePaths = fileNames.Where(fileName => IsInsideFolder(imagePath, fileName)).Select(fileName => Path.Combine(imagePath, fileName));

            foreach (var filePath in fileNamePaths)
            {
                if (_fileAccess.FileExists(filePath))
                {
                    _fileAccess.DeleteFile(filePath);
                }

                string hashFilePath = filePath + ".md5";
                if (_fileAccess.FileExists(hashFilePath))
                {
                    _fileAccess.DeleteFile(hashFilePath);
                }
            }
        }

        public void DeleteInstructionsFile(string surveyId)
        {
            string filePath = Path.Combine(_pathProvider.SurveyInstructionsPath, surveyId + ".pdf");
            if (_fileAccess.FileExists(filePath))
            {
                _fileAccess.DeleteFile(filePath);
            }

            filePath = Path.Combine(_pathProvider.SurveyInstructionsPath, surveyId + ".pdf.md5");
            if (_fileAccess.FileExists(filePath))
            {
                _fileAccess.DeleteFile(filePath);
            }
        }

        /// <summary>
        /// Throws on a null or empty id before recursively removing the survey's media download
        /// temp folder.
        /// </summary>
        public void DeleteSurveyTempFolder(string surveyId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");
            var path = _pathProvider.DownloadMediaTempPath(surveyId);
            _fileAccess.DeleteFolder(path, true);
        }
    }
}
