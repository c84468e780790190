/*
 * Finds the captured media files of every survey in the domain and encrypts, with the current
 * user's key, those that are not yet encrypted, replacing each file in place. Detection works by
 * trying to decrypt a file, so every file in each existing captured-media folder is read in full.
 * Folders that do not exist are skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Media
{
    [Binding(typeof(IMediaFilesConverterHelper))]
    public class MediaFilesConverterHelper:IMediaFilesConverterHelper
    {
        private readonly ISurveysRepository _surveysRepository;
        private readonly IPathProvider _pathProvider;
        private readonly IFileAccess _fileAccess;
        private readonly IEncryptionFacade _encryptionFacade;
        private readonly ILogger _log;

        public MediaFilesConverterHelper(ILogger log, ISurveysRepository surveysRepository, IPathProvider pathProvider, IFileAccess fileAccess, IEncryptionFacade encryptionFacade)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(encryptionFacade, "encryptionFacade");
            _log = log.ForContext(GetType());
            _surveysRepository = surveysRepository;
            _pathProvider = pathProvider;
            _fileAccess = fileAccess;
            _encryptionFacade = encryptionFacade;
        }

        public void MigrateUnencryptedCapturedMediaFiles()
        {
            var mediaFilePaths = GetCapturedMediaFilePaths();
            EncryptUnencryptedFiles(mediaFilePaths);
        }

        /// <summary>
        /// Folders are resolved per survey id, and the collected list holds full paths as GetFiles
        /// returns them.
        /// </summary>
        private IEnumerable<string> GetCapturedMediaFilePaths()
        {
            var surveys = _surveysRepository.FindSurveysForDomain();
            var filePaths = new List<string>();
            foreach (var survey in surveys)
            {
                var capturedMediaPath = _pathProvider.GetPathForCapturedMediaFolder(survey.SurveyId);
                
                if (_fileAccess.FolderExists(capturedMediaPath))
                {
                    // All files in the folder are taken, whatever their extension.
                    var filesInFolder = _fileAccess.GetFiles(capturedMediaPath);
                    filePaths.AddRange(filesInFolder);
                }
            }
            return filePaths;
        }

        private void EncryptUnencryptedFiles(IEnumerable<string> filePaths)
        {

            // Files are processed one at a time, so a rethrown I/O or memory error stops the
            // migration, with earlier files already converted.
            foreach (var filePath in filePaths)
            {
                if (!IsEncryptedFile(filePath))
                {
                    EncryptFile(filePath);
                }
            }
        }

        /// <summary>
        /// Detects encryption by decrypting the whole file into memory. If Decrypt throws for any
        /// reason other than an I/O error or memory shortage, the file counts as unencrypted and
        /// will be encrypted.
        /// </summary>
        private bool IsEncryptedFile(string filePath)
        {
            using (var readStream = _fileAccess.OpenRead(filePath))
            {
                using (var decryptedMemoryStream = new System.IO.MemoryStream())
                {
                    try
                    {
                        // The decrypted output is held in memory and discarded; only whether
                        // Decrypt completes matters.
                        _encryptionFacade.Decrypt(CurrentUser.Current.EncryptionKey, readStream, decryptedMemoryStream);
                        return true; 
                    }
                    catch (System.IO.IOException)
                    {
                        // I/O and memory errors are rethrown, so an unreadable file stops the
                        // migration instead of being treated as unencrypted.
                        throw;
                    }
                    catch (OutOfMemoryException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        return false;// assume file isn't encrypted
                    }
                }
            }
        }

        private void EncryptFile(string filePath)
        {
            var rnd = new Random();
            // The random suffix gives a distinct temp name, e.g. photo.jpg becomes
            // photo.jpg.773344432.temp; Next returns a non-negative int.
            var temporaryFilePath = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.temp", filePath, rnd.Next()); //ladiesandgents.png.773344432.temp
            _log.WithCustomProperty("FilePath", filePath).Verbose("Encypting file");
            // The encrypted copy is completed and both streams are closed before the original is
            // touched, so a failure during encryption leaves the original in place.
            using (var readStream = _fileAccess.OpenRead(filePath))
            {
                using (var writeStream = _fileAccess.Create(temporaryFilePath))
                {
                    _encryptionFacade.Encrypt(CurrentUser.Current.EncryptionKey, readStream, writeStream);
                }
            }
            // The original is deleted and the encrypted temp file then takes its name; between
            // these two steps only the temp copy holds the data.
            _fileAccess.DeleteFile(filePath);
            _fileAccess.MoveFile(temporaryFilePath, filePath);
            _fileAccess.DeleteFile(temporaryFilePath);
        }
        
    }
}
