/*
 * Encrypts, with the current user's key, every captured media file that does not yet decrypt with
 * that key, across all surveys in the domain. MigrateUnencryptedCapturedMediaFiles first collects
 * the file paths from each survey's captured-media folder. It then tests each file by a trial
 * decryption and replaces the ones that fail with an encrypted copy. Files that already decrypt
 * are skipped, so a second run leaves converted files alone.
 */
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;

namespace Nfield.Capi.Client.Core.Media
{
    [Binding(typeof(IMediaFilesConverterHelper))]
    public class MediaFilesConverterHelper : IMediaFilesConverterHelper
    {
        private readonly ISurveysRepository _surveysRepository;
        private readonly IPathProvider _pathProvider;
        private readonly IFileAccess _fileAccess;
        private readonly IEncryptionFacade _encryptionFacade;
        private readonly ILogger _log;
        private readonly ICurrentUser _currentUser;

        public MediaFilesConverterHelper(
            ILogger log,
            ISurveysRepository surveysRepository,
            IPathProvider pathProvider,
            IFileAccess fileAccess,
            IEncryptionFacade encryptionFacade,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(encryptionFacade, "encryptionFacade");
            Ensure.ArgumentNotNull(currentUser, "currentUser");

            _log = log.ForContext(GetType());
            _surveysRepository = surveysRepository;
            _pathProvider = pathProvider;
            _fileAccess = fileAccess;
            _encryptionFacade = encryptionFacade;
            _currentUser = currentUser;
        }

        public void MigrateUnencryptedCapturedMediaFiles()
        {
            var filePaths = GetCapturedMediaFilePaths();
            EncryptUnencryptedFiles(filePaths);
        }

        private System.Collections.Generic.IEnumerable<string> GetCapturedMediaFilePaths()
        {
            var surveys = _surveysRepository.FindSurveysForDomain();
            var filePaths = new System.Collections.Generic.List<string>();

            foreach (var survey in surveys)
            {
                var folder = _pathProvider.GetPathForCapturedMediaFolder(survey.SurveyId);
                // Surveys without a captured-media folder contribute nothing, and the whole list
                // is built before any file is rewritten.
                if (!_fileAccess.FolderExists(folder)) continue;

                var files = _fileAccess.GetFiles(folder);
                filePaths.AddRange(files);
            }

            return filePaths;
        }

        private void EncryptUnencryptedFiles(System.Collections.Generic.IEnumerable<string> filePaths)
        {
            foreach (var filePath in filePaths)
            {
                if (IsEncryptedFile(filePath))
                    continue;

                EncryptFile(filePath);
            }
        }

        /// <summary>
        /// Any exception from Decrypt but an I/O error or memory shortage counts as "not encrypted".
        /// Success means the file already decrypts with the current user's key and is left alone.
        /// </summary>
        private bool IsEncryptedFile(string filePath)
        {
            using (var file = _fileAccess.OpenRead(filePath))
            using (var decrypted = new MemoryStream())
            {
                try
                {
                    _encryptionFacade.Decrypt(_currentUser.EncryptionKey, file, decrypted);
                }
                catch (IOException)
                {
                    throw;
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
        }

        private void EncryptFile(string filePath)
        {
            // Four random bytes become a signed int suffix, so the temp name differs from the
            // source path and may look like "clip.mp4.-1824312.temp".
            using (var rngCsp = RandomNumberGenerator.Create())
            {
                var byteArray = new byte[4];
                rngCsp.GetBytes(byteArray);
                var randomInt = BitConverter.ToInt32(byteArray, 0);
                var tempFilePath = string.Format(CultureInfo.InvariantCulture ,"{0}.{1}.temp", filePath, randomInt);

                _log.WithCustomProperty("filePath", filePath).Verbose("Encypting file");

                using (var unencryptedFile = _fileAccess.OpenRead(filePath))
                using (var encryptedFile = _fileAccess.Create(tempFilePath))
                {
                    // Both streams are closed at the end of this block, before the original is
                    // deleted, so the encrypted copy is complete on disk when it takes over the
                    // original path. If Encrypt throws, the original stays in place and the temp
                    // file remains.
                    _encryptionFacade.Encrypt(_currentUser.EncryptionKey, unencryptedFile, encryptedFile);
                }
                // The original is deleted first, and only then is the temp file moved onto its
                // path.
                _fileAccess.DeleteFile(filePath);
                _fileAccess.MoveFile(tempFilePath, filePath);
                _fileAccess.DeleteFile(tempFilePath);
            }
        }
    }
}
