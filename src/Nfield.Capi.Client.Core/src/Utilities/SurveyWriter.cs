/*
 * Keeps a survey's files on local storage through injected path, file and hash services. A survey
 * file is first saved in the temp folder and its hash recorded, then moved with its .md5 sidecar
 * into the root or a chosen folder. Media arrives either as numbered zip chunks that are unpacked
 * into the survey's images folder, or as single files copied from a temp location, and every
 * placed media file gets a hash written. Deletion clears the .qck file and its .md5, the images
 * folder, the temp media folder and the PDF instructions. Paths built from file names in CopyMedia
 * and DeleteMediaFiles go through CombineWithinFolder, which rejects names that leave their base
 * folder.
 */
namespace Nfield.Capi.Client.Core.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    using TordeRia;
    using TordeRia.DependencyInjection;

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

            this._pathProvider = pathProvider;
            this._fileHasher = fileHasher;
            this._fileAccess = fileAccess;
        }

        /// <summary>
        /// Writes the data as TempPath/surveyId+extension and then records the supplied md5 for
        /// that path; MoveSurveyFile later expects the file and a sidecar with an added .md5 under
        /// these names. For example, "S1" with ".qck" gives S1.qck.
        /// </summary>
        public void SaveSurveyFile(string surveyId, byte[] data, string md5, string fileExtension)
        {
            var destinationFilePath = Path.Combine(this._pathProvider.TempPath, surveyId + fileExtension);
            this._fileAccess.WriteFile(destinationFilePath, data);
            this._fileHasher.WriteHash(destinationFilePath, md5);
        }

        /// <summary>
        /// Passing null makes the three-argument overload fall back to RootPath.
        /// </summary>
        public void MoveSurveyFile(string surveyId, string fileExtension)
        {
            this.MoveSurveyFile(surveyId, fileExtension, null);
        }

        public void MoveSurveyFile(string surveyId, string fileExtension, string destinationPath)
        {
            // A null or empty destination means the root path.
            if (string.IsNullOrEmpty(destinationPath))
            {
                destinationPath = this._pathProvider.RootPath;
            }

            var currentFile = Path.Combine(this._pathProvider.TempPath, surveyId + fileExtension);
            var destinationFile = Path.Combine(destinationPath, surveyId + fileExtension);

            // The data file moves before its .md5 sidecar; if this move throws, the sidecar stays
            // in the temp folder.
            this.MoveFile(currentFile, destinationFile);

            currentFile = Path.Combine(this._pathProvider.TempPath, surveyId + fileExtension + ".md5");
            destinationFile = Path.Combine(destinationPath, surveyId + fileExtension + ".md5");

            this.MoveFile(currentFile, destinationFile);
        }

        /// <summary>
        /// Deletes any existing destination first so that the move replaces an older copy.
        /// </summary>
        private void MoveFile(string sourceFile, string destinationFile)
        {
            if (this._fileAccess.FileExists(destinationFile))
            {
                this._fileAccess.DeleteFile(destinationFile);
            }

            this._fileAccess.MoveFile(sourceFile, destinationFile);
        }

        /// <summary>
        /// Removes what is kept for the survey: the .qck file and its .md5 in the root, and the
        /// survey's images folder with its contents. Each item is checked for existence first, so a
        /// missing one is skipped. The temp media folder and the instructions PDF are removed after
        /// that.
        /// </summary>
        public void DeleteSurveyFiles(string surveyId)
        {
            var destinationFile = Path.Combine(this._pathProvider.RootPath, surveyId + ".qck");
            if (this._fileAccess.FileExists(destinationFile))
            {
                this._fileAccess.DeleteFile(destinationFile);
            }

            destinationFile = Path.Combine(this._pathProvider.RootPath, surveyId + ".qck.md5");
            if (this._fileAccess.FileExists(destinationFile))
            {
                this._fileAccess.DeleteFile(destinationFile);
            }

            destinationFile = Path.Combine(this._pathProvider.SurveyImagesPath, surveyId);
            if (this._fileAccess.FolderExists(destinationFile))
            {
                this._fileAccess.DeleteFolder(destinationFile, true);
            }

            // clean temp folder
            this.DeleteSurveyTempFolder(surveyId);

            // clean instructions
            this.DeleteInstructionsFile(surveyId);
        }

        /// <summary>
        /// Writes one downloaded chunk to the zip path for that chunk number. UnzipMedia later
        /// reads chunks 0 to numberOfChunks-1 from the same paths.
        /// </summary>
        public void SaveSurveyMedia(string surveyId, byte[] data, int chunk)
        {
            using (var ms = new MemoryStream(data))
            {
                // FileMode.Create truncates an earlier file of the same name rather than appending
                // to it.
                using (var fs = File.Open(this._pathProvider.DownloadMediaZipPath(surveyId, chunk), FileMode.Create, System.IO.FileAccess.Write))
                {
                    fs.Write(ms.ToArray(), 0, (int)ms.Length);
                }
            }
        }

        /// <summary>
        /// For each chunk, opens its zip, extracts only the entries whose name matches a requested
        /// file name, and writes the expected hash for each one; entries not requested are ignored.
        /// With 3 chunks, the paths for 0, 1 and 2 are processed in turn. A missing chunk makes
        /// ZipFile.OpenRead throw, which stops the loop before later chunks are read.
        /// </summary>
        public void UnzipMedia(string surveyId, IEnumerable<FileWithHash> mediaToDownload, int numberOfChunks)
        {
            Ensure.ArgumentNotNull(mediaToDownload, "mediaToDownload");

            for (int i = 0; i < numberOfChunks; i++)
            {
                var tempFile = this._pathProvider.DownloadMediaZipPath(surveyId, i);
                var imagePath = Path.Combine(this._pathProvider.SurveyImagesPath, surveyId);
                using (var archive = ZipFile.OpenRead(tempFile))
                {
                    foreach (var fileWithHash in mediaToDownload)
                    {
                        // Name is the entry's last path segment and is compared ordinally; the
                        // first entry with that name is used.
                        var zipEntry = archive.Entries.FirstOrDefault(e => e.Name.OrdinalEquals(fileWithHash.FileName));
                        if (zipEntry != null)
                        {
                            zipEntry.ExtractToDirectory(imagePath, true);
                            this._fileHasher.WriteHash(Path.Combine(imagePath, fileWithHash.FileName), fileWithHash.Hash);
                        }
                    }
                }

                // The chunk file is deleted only after the using block has closed the archive that
                // reads it.
                File.Delete(tempFile);
            }
        }

        /// <summary>
        /// Copies each file from its temp download path into the survey's images folder,
        /// overwriting any existing copy, then writes its hash. The folder is created the first
        /// time it is missing.
        /// </summary>
        public void CopyMedia(string surveyId, IEnumerable<FileWithHash> mediaToDownload)
        {
            Ensure.ArgumentNotNull(mediaToDownload, "mediaToDownload");

            foreach (var fileWithHash in mediaToDownload)
            {
                var tempFile = this._pathProvider.DownloadMediaTempPath(surveyId, fileWithHash.FileName);

                // Throws ArgumentException if surveyId resolves outside SurveyImagesPath, for
                // example a value starting with "..".
                var imagePath = CombineWithinFolder(this._pathProvider.SurveyImagesPath, surveyId);
                if (!this._fileAccess.FolderExists(imagePath))
                {
                    this._fileAccess.CreateFolder(imagePath);
                }

                var destinationPath = CombineWithinFolder(imagePath, fileWithHash.FileName);
                this._fileAccess.CopyFile(tempFile, destinationPath, true);
                this._fileHasher.WriteHash(destinationPath, fileWithHash.Hash);
            }
        }
        
        /// <summary>
        /// Deletes each named file and its .md5 sidecar under path/surveyId, skipping any that do
        /// not exist. Select is lazy, so a name that leaves the folder throws only when the loop
        /// reaches it, after the earlier names have been deleted.
        /// </summary>
        public void DeleteMediaFiles(string surveyId, IEnumerable<string> fileNames, string path)
        {
            var imagePath = CombineWithinFolder(path, surveyId);
            var filePaths = fileNames.Select(fileName => CombineWithinFolder(imagePath, fileName));
            foreach (var filePath in filePaths)
            {
                if (this._fileAccess.FileExists(filePath))
                {
                    this._fileAccess.DeleteFile(filePath);
                }

                var filePathMd5 = filePath + ".md5";
                if (this._fileAccess.FileExists(filePathMd5))
                {
                    this._fileAccess.DeleteFile(filePathMd5);
                }
            }
        }

        /// <summary>
        /// Removes the instructions PDF and its .md5, each only if it is present.
        /// </summary>
        public void DeleteInstructionsFile(string surveyId)
        {
            var instructionsFile = Path.Combine(this._pathProvider.SurveyInstructionsPath, surveyId + ".pdf");
            if (this._fileAccess.FileExists(instructionsFile))
            {
                this._fileAccess.DeleteFile(instructionsFile);
            }

            instructionsFile = Path.Combine(this._pathProvider.SurveyInstructionsPath, surveyId + ".pdf.md5");
            if (this._fileAccess.FileExists(instructionsFile))
            {
                this._fileAccess.DeleteFile(instructionsFile);
            }
        }

        /// <summary>
        /// Throws on a null or empty surveyId before the survey's temp media folder is deleted with
        /// its contents.
        /// </summary>
        public void DeleteSurveyTempFolder(string surveyId)
        {
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            var tempFile = this._pathProvider.DownloadMediaTempPath(surveyId);

            this._fileAccess.DeleteFolder(tempFile, true);
        }

        /// <summary>
        /// Combines a base folder with a relative path and throws ArgumentException unless the
        /// resolved result lies inside the base. The result returned is the combined path, not the
        /// full path. A null or empty base stands for the current directory. The base gets a
        /// trailing separator so that a sibling such as images2 is not taken as being inside
        /// images. If relativePath is rooted, Path.Combine returns it alone, and it passes only if
        /// it falls under the base.
        /// </summary>
        private static string CombineWithinFolder(string baseFolder, string relativePath)
        {
            var combined = Path.Combine(baseFolder ?? string.Empty, relativePath);
            var baseFullPath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFullPath += Path.DirectorySeparatorChar;
            }

            // Ordinal prefix test. For example, base C:\data\ with relative ..\x resolves to C:\x,
            // which does not start with C:\data\, so it is rejected.
            if (!Path.GetFullPath(combined).StartsWith(baseFullPath, StringComparison.Ordinal))
            {
                throw new ArgumentException("Path must be located inside its base folder.", nameof(relativePath));
            }

            return combined;
        }
    }
}
