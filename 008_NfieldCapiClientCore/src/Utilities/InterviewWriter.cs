/*
 * Keeps an encrypted snapshot of the current interviewer's in-progress interview on disk so it can
 * be read back later. Every path is built from the domain and interviewer of CurrentUser.Current,
 * and that user's key encrypts the file, so the current user must be set before any call. Most
 * public methods do nothing, or return null, when InterviewAutomatedStoringEnabled is off.
 * IsTempCapiInterviewDataPresent ignores the setting, and DeleteAllTempCapiInterviewData runs only
 * when it is off. Writes rotate through three files (new, main and backup), and reads recover from
 * a rotation that stopped halfway.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Utilities
{
    [Binding(typeof(IInterviewWriter))]
    public class InterviewWriter : MarshalByRefObject, IInterviewWriter
    {
        private readonly IPathProvider _pathProvider;
        private readonly IFileAccess _fileAccess;
        private readonly IEncryptionFacade _encryptionFacade;
        private readonly IApplicationSettings _applicationSettings;
        private readonly ILogger _log;

        public InterviewWriter(
            IPathProvider pathProvider,
            IFileAccess fileAccess,
            IEncryptionFacade encryptionFacade,
            IApplicationSettings applicationSettings,
            ILogger log)
        {
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(encryptionFacade, "encryptionFacade");
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(applicationSettings, "applicationSettings");

            _pathProvider = pathProvider;
            _fileAccess = fileAccess;
            _encryptionFacade = encryptionFacade;
            _applicationSettings = applicationSettings;
            _log = log.ForContext(GetType());
        }

        public bool IsInterviewAutomatedStoringEnabled()
        {
            return _applicationSettings.InterviewAutomatedStoringEnabled;
        }

        /// <summary>
        /// Writes the bytes encrypted to "&lt;id&gt;_new.txt" first, so the existing snapshot stays
        /// intact until the new one is complete. The old "&lt;id&gt;.txt" is then parked as
        /// "&lt;id&gt;_temp.txt", the new file takes the main name, and the parked copy is removed.
        /// If the process stops between the two moves, only the backup exists, and
        /// GetSerializedTempInterviewData restores it.
        /// </summary>
        public async Task StoreTempCapiInterviewDataAsync(byte[] interviewTempData)
        {
            if (!_applicationSettings.InterviewAutomatedStoringEnabled)
            {
                return;
            }

            _log.Debug("Interview writer - Storing temp interview data for interviewer");
            var domainTempStoragePath = _pathProvider.GetDomainInterviewTempDataPath(CurrentUser.Current.DomainId, true);

            var interviewerNewTempFilePath = GetInterviewerTempFilePath(domainTempStoragePath, CurrentUser.Current.InterviewerId + "_new");
            try
            {
                await WriteAndEncryptFileAsync(interviewerNewTempFilePath, interviewTempData);

                var interviewerHelpTempFilePath = GetInterviewerHelpTempFilePath(domainTempStoragePath, CurrentUser.Current.InterviewerId);
                // A backup left over from an earlier run is cleared first so the following move
                // has a free target.
                if (_fileAccess.FileExists(interviewerHelpTempFilePath))
                {
                    _fileAccess.DeleteFile(interviewerHelpTempFilePath);
                }

                var interviewerTempFilePath = GetInterviewerTempFilePath(domainTempStoragePath, CurrentUser.Current.InterviewerId);

                if (_fileAccess.FileExists(interviewerTempFilePath))
                {
                    _fileAccess.MoveFile(interviewerTempFilePath, interviewerHelpTempFilePath);
                }

                _fileAccess.MoveFile(interviewerNewTempFilePath, interviewerTempFilePath);

                if (_fileAccess.FileExists(interviewerHelpTempFilePath)) 
                {
                    _fileAccess.DeleteFile(interviewerHelpTempFilePath);
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Failures are logged and not rethrown, so the awaiting caller completes normally
                // and whatever main or backup file existed at that step stays on disk.
                _log.Error("Error storing temporary Capi Interview Data, file in use");
            }
            catch (Exception ex)
            {
                _log.Error(ex,"Error storing temporary Capi Interview Data");
            }
        }

        /// <summary>
        /// Returns the decrypted bytes of the main snapshot, or null when neither file exists. If
        /// only the backup is present, a store was interrupted after parking the old file, so the
        /// backup is moved back to the main name before reading.
        /// </summary>
        private byte[] GetSerializedTempInterviewData()
        {
            var domainTempStoragePath = _pathProvider.GetDomainInterviewTempDataPath(CurrentUser.Current.DomainId);

            var interviewerTempFilePath = GetInterviewerTempFilePath(domainTempStoragePath, CurrentUser.Current.InterviewerId);

            var interviewerHelpTempFilePath = GetInterviewerHelpTempFilePath(domainTempStoragePath, CurrentUser.Current.InterviewerId);

            if (_fileAccess.FileExists(interviewerHelpTempFilePath) && !_fileAccess.FileExists(interviewerTempFilePath))
            {
                _fileAccess.MoveFile(interviewerHelpTempFilePath, interviewerTempFilePath);
            }

            if (!_fileAccess.FileExists(interviewerTempFilePath))
            {
                return null;
            }

            return DecryptFile(interviewerTempFilePath);
        }

        /// <summary>
        /// Returns null when storing is off, when no snapshot exists, when the decrypted data is
        /// empty, or when the deserialized object is not an InterviewTempData.
        /// </summary>
        public InterviewTempData GetInterviewTempData()
        {
            if (!_applicationSettings.InterviewAutomatedStoringEnabled)
            {
                return null;
            }

            var serializedTempData = GetSerializedTempInterviewData();

            if (serializedTempData == null || serializedTempData.Length == 0)
            {
                return null;
            }

            // The stored bytes must be BinaryFormatter output, since
            // StoreTempCapiInterviewDataAsync receives them already serialized from its caller and
            // only encrypts them.
            var formatter = new BinaryFormatter();
            using (var ms = new MemoryStream(serializedTempData))
            {
                return formatter.Deserialize(ms) as InterviewTempData;
            }
        }

        /// <summary>
        /// Removes the current interviewer's main and backup snapshots, then removes the domain
        /// folder only once it holds no files, so other interviewers' snapshots in that domain keep
        /// the folder in place.
        /// </summary>
        public void DeleteTempCapiInterviewData()
        {
            if (!_applicationSettings.InterviewAutomatedStoringEnabled)
            {
                return;
            }

            _log.Debug("Interview writer - Deleting temp interview data for interviewer");

            var domainTempFolderPath = _pathProvider.GetDomainInterviewTempDataPath(CurrentUser.Current.DomainId);

            // delete temp interview data file
            var interviewerTempFilePath = GetInterviewerTempFilePath(domainTempFolderPath, CurrentUser.Current.InterviewerId);
            if (_fileAccess.FileExists(interviewerTempFilePath))
            {
                _fileAccess.DeleteFile(interviewerTempFilePath);
            }

            // delete temp help file
            var interviewerHelpTempFilePath = GetInterviewerHelpTempFilePath(domainTempFolderPath, CurrentUser.Current.InterviewerId);
            if (_fileAccess.FileExists(interviewerHelpTempFilePath))
            {
                _fileAccess.DeleteFile(interviewerHelpTempFilePath);
            }

            // delete folder if no temp files present
            if (_fileAccess.FolderExists(domainTempFolderPath) && !_fileAccess.GetFiles(domainTempFolderPath).Any())
            {
                _fileAccess.DeleteFolder(domainTempFolderPath, true);
            }
        }

        /// <summary>
        /// Returns true if either file exists, because a lone backup is still restored on read.
        /// </summary>
        public bool IsTempCapiInterviewDataPresent()
        {
            var domainTempFolderPath = _pathProvider.GetDomainInterviewTempDataPath(CurrentUser.Current.DomainId);

            var interviewerTempFilePath = GetInterviewerTempFilePath(domainTempFolderPath, CurrentUser.Current.InterviewerId);

            var interviewerHelpTempFilePath = GetInterviewerHelpTempFilePath(domainTempFolderPath, CurrentUser.Current.InterviewerId);

            return _fileAccess.FileExists(interviewerTempFilePath) || _fileAccess.FileExists(interviewerHelpTempFilePath);
        }

        /// <summary>
        /// Acts only when automated storing is off, and then recursively removes the whole folder
        /// at InterviewTempDataPath rather than a single domain's folder.
        /// </summary>
        public void DeleteAllTempCapiInterviewData()
        {
            if (_applicationSettings.InterviewAutomatedStoringEnabled)
			{
                return;
            }

            _log.Debug("Interview writer - Deleting all temp interview data since 'Interview automated storing' is enabled.");
            _fileAccess.DeleteFolder(_pathProvider.InterviewTempDataPath, true);
        }

        /// <summary>
        /// Builds the main snapshot name; for example, interviewer "A12" gives "A12.txt" in the
        /// domain folder, and "A12_new" gives the staging file "A12_new.txt".
        /// </summary>
        internal static string GetInterviewerTempFilePath(string domainTempStoragePath, string interviewerId)
        {
            return Path.Combine(domainTempStoragePath, interviewerId + ".txt");
        }

        /// <summary>
        /// Builds the backup name used during rotation, for example "A12_temp.txt".
        /// </summary>
        internal static string GetInterviewerHelpTempFilePath(string domainTempStoragePath, string interviewerId)
        {
            return Path.Combine(domainTempStoragePath, interviewerId + "_temp.txt");
        }

        /// <summary>
        /// Both streams are closed when the using blocks end, before the caller moves the file, so
        /// the moves act on a complete, released file.
        /// </summary>
        private async Task WriteAndEncryptFileAsync(string interviewerTempFilePath, byte[] interviewTempData)
        {
            using (var unencryptedFile = new MemoryStream(interviewTempData))
            using (var encryptedFile = _fileAccess.Create(interviewerTempFilePath))
            {
                await _encryptionFacade.EncryptAsync(
                    CurrentUser.Current.EncryptionKey,
                    unencryptedFile,
                    encryptedFile);
            }
        }

        /// <summary>
        /// Decrypts the whole file into memory with the current user's key and returns the
        /// plaintext bytes after both streams are closed.
        /// </summary>
        private byte[] DecryptFile(string interviewerTempFilePath)
        {
            byte[] data;
            using (var encryptedFile = _fileAccess.OpenRead(interviewerTempFilePath))
            using (var unencryptedFile = new MemoryStream())
            {
                _encryptionFacade.Decrypt(
                    CurrentUser.Current.EncryptionKey,
                    encryptedFile,
                    unencryptedFile);

                data = unencryptedFile.ToArray();
            }

            return data;
        }

        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
