/*
 * Handles captured-media files for the current user. It turns a plain temp file into a signature
 * file plus an encrypted file and then deletes the temp, decrypts a file to a side copy for
 * reading, and deletes or checks files. The signature file is the destination path plus
 * ".hmac512". It holds the interviewer id as UTF-16 bytes followed by a signature over the plain
 * content, made with the user's signing key. Encryption and decryption both use the user's
 * encryption key.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.Signing;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;
using System.IO;
using System.Text;
using CurrentUserImpl = Nfield.Capi.Client.Core.ClientData.ICurrentUser;

namespace Nfield.Capi.Client.Core.Media
{
    [Binding(typeof(IFileEncryptionManager), Behavior = BindingBehavior.Singleton)]
    internal class FileEncryptionManager : IFileEncryptionManager
    {
        private readonly ILogger _log;
        private readonly IEncryptionFacade _encryptionFacade;
        private readonly IFileAccess _fileAccess;
        private readonly IPathProvider _pathProvider;
        private readonly IDataSigner _dataSigner;
        private readonly CurrentUserImpl _currentUser;

        private const string SignedFileExtension = ".hmac512";
        
        public FileEncryptionManager(ILogger log, IEncryptionFacade encryptionFacade, IFileAccess fileAccess, IPathProvider pathProvider, IDataSigner dataSigner, CurrentUserImpl currentUser)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(encryptionFacade, "encryptionFacade");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(dataSigner, "dataSigner");
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            _log = log.ForContext(GetType());
            _encryptionFacade = encryptionFacade;
            _fileAccess = fileAccess;
            _pathProvider = pathProvider;
            _dataSigner = dataSigner;
            _currentUser = currentUser;
        }

        /// <summary>
        /// Always the fixed name "captureRec.&lt;ext&gt;" in mediaPath's folder. For example,
        /// "m/q1.mpeg4" with "mpeg4" gives "captureRec.mpeg4" inside "m". Every recording into one
        /// folder therefore reuses the same temp file.
        /// </summary>
        public string GetTempFilePath(string mediaPath, string fileExtension)
        {
            return Path.Combine(_pathProvider.GetDirectoryName(mediaPath), "captureRec." + fileExtension);
        }

        /// <summary>
        /// The temp file is read twice: once for signing and once, from the start, for encryption.
        /// It is deleted only after both writes finish; if either throws, the temp file stays.
        /// </summary>
        public void EncryptAndSaveFile(string filePath, string tempFilePath)
        {
            using (var file = _fileAccess.OpenRead(tempFilePath))
            {
                using (var destination = _fileAccess.Create(filePath + SignedFileExtension))
                {
                    var interviewerIdAsBytes = Encoding.Unicode.GetBytes(_currentUser.InterviewerId);
                    destination.Write(interviewerIdAsBytes, 0, interviewerIdAsBytes.Length);
                    byte[] hash = _dataSigner.Sign(_currentUser.GetSigningKey(), file);
                    destination.Write(hash, 0, hash.Length);
                }
            }
            using (var file = _fileAccess.OpenRead(tempFilePath))
            {
                using (var destination = _fileAccess.Create(filePath))
                {
                    _encryptionFacade.Encrypt(_currentUser.EncryptionKey, file, destination);
                }
            }

            DeleteFile(tempFilePath);
        }

        /// <summary>
        /// Removes the signature file, then the encrypted file, each only if it exists. A null or
        /// empty path does nothing.
        /// </summary>
        public void ClearFiles(string filePath)
        {
            _log.Debug("clear Audio");
            if (!string.IsNullOrEmpty(filePath))
            {
                if (FileExists(filePath + SignedFileExtension))
                {
                    _fileAccess.DeleteFile(filePath + SignedFileExtension);
                }

                if (FileExists(filePath))
                {
                    _fileAccess.DeleteFile(filePath);
                }
            }
        }

        /// <summary>
        /// Null or empty paths are ignored, so an unset temp path can be passed safely.
        /// </summary>
        public void DeleteFile(string filePath)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                _fileAccess.DeleteFile(filePath);
            }
        }

        /// <summary>
        /// Writes beside the source with "_decrypted" appended, so "a.mpeg4" becomes
        /// "a.mpeg4_decrypted". The caller must delete the copy, as AudioManager does when playback
        /// stops.
        /// </summary>
        public string DecryptFile(string filePath)
        {
            var tempDecryptedFilePath = filePath + "_decrypted";

            using (var file = _fileAccess.OpenRead(filePath))
            {
                using (var destination = _fileAccess.Create(tempDecryptedFilePath))
                {
                    _encryptionFacade.Decrypt(_currentUser.EncryptionKey, file, destination);
                }
            }
            return tempDecryptedFilePath;
        }

        public bool FileExists(string filePath)
        {
            return _fileAccess.FileExists(filePath);
        }
    }
}
