/*
 * Stores an interviewer's in-progress interview data as encrypted files in a per-domain temp
 * folder and reads it back for resuming, gated by the EnableInterviewAutomatedStoring setting.
 * File names come from the current user's interviewer id: "<id>.txt" holds the current data,
 * "<id>_new.txt" is written first, and "<id>_temp.txt" keeps the previous copy during the swap.
 * Storing writes the new file, moves the current one aside, promotes the new one and then removes
 * the aside copy. Reading promotes the aside copy when the current file is missing, decrypts it
 * with the user's encryption key and deserializes only InterviewTempData.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Model;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Core.Utilities
{
    [Binding(typeof(IInterviewWriter))]
	public class InterviewWriter : MarshalByRefObject, IInterviewWriter
	{
		private readonly IPathProvider _pathProvider;
        private readonly IFileAccess _fileAccess;
        private readonly IEncryptionFacade _encryptionFacade;
        private readonly ISettingsManager _settingsManager;
		private readonly ILogger _log;
        private readonly ICurrentUser _currentUser;

	    public InterviewWriter(IPathProvider pathProvider, IFileAccess fileAccess,
			IEncryptionFacade encryptionFacade, ISettingsManager settingsManager, 
			ILogger log, ICurrentUser currentUser)
		{
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
			Ensure.ArgumentNotNull(encryptionFacade, "encryptionFacade");
            Ensure.ArgumentNotNull(log, "log");
			Ensure.ArgumentNotNull(settingsManager, "settingsManager");
			Ensure.ArgumentNotNull(currentUser, "currentUser");

            _pathProvider = pathProvider;
            _fileAccess = fileAccess;
            _encryptionFacade = encryptionFacade;
			_settingsManager = settingsManager;
			_log = log.ForContext(GetType());
            _currentUser = currentUser;
		}

        /// <summary>
        /// Read from settings on every access, so a settings change applies on the next call.
        /// </summary>
        public bool IsInterviewAutomatedStoringEnabled => _settingsManager.GetBool(SettingKey.EnableInterviewAutomatedStoring);

        /// <summary>
        /// Errors are logged and swallowed, never thrown to the caller. An
        /// UnauthorizedAccessException is logged without its exception detail.
        /// </summary>
        public async Task StoreTempCapiInterviewDataAsync(byte[] interviewTempData)
		{
			if (!IsInterviewAutomatedStoringEnabled)
			{
				return;
			}
	        _log.Debug("Interview writer - Storing temp interview data for interviewer");

            var domainTempStoragePath = _pathProvider.GetDomainInterviewTempDataPath(_currentUser.DomainId, true);
            
            // Appending "_new" to the id gives "<id>_new.txt". Writing here first leaves any
            // existing "<id>.txt" intact if encryption or writing fails.
            var interviewerNewTempFilePath = GetInterviewerTempFilePath(domainTempStoragePath, _currentUser.InterviewerId + "_new");
            try
            {
                // persisting the file as NewTemp
                await WriteAndEncryptFileAsync(interviewerNewTempFilePath, interviewTempData).ConfigureAwait(false);

                var interviewerHelpTempFilePath = GetInterviewerHelpTempFilePath(domainTempStoragePath, _currentUser.InterviewerId);

                // Removes any leftover aside copy before the current file is moved into that name.
                if (_fileAccess.FileExists(interviewerHelpTempFilePath))
                {
                    // removing any existing temp
                    _fileAccess.DeleteFile(interviewerHelpTempFilePath);
                }

                // If the process stops after the current file is moved aside but before the new
                // one is promoted, only "<id>_temp.txt" is left. GetSerializedTempInterviewData
                // restores it in that case.
                var interviewerTempFilePath = GetInterviewerTempFilePath(domainTempStoragePath, _currentUser.InterviewerId);
                if (_fileAccess.FileExists(interviewerTempFilePath))
                {
                    // if there is a temp file already, then make it the temp help file
                    _fileAccess.MoveFile(interviewerTempFilePath, interviewerHelpTempFilePath);
                }

                // make the NewTemp the current temp
                _fileAccess.MoveFile(interviewerNewTempFilePath, interviewerTempFilePath);

                // Once the new file is current, the previous copy is no longer needed.
                if (_fileAccess.FileExists(interviewerHelpTempFilePath))
                {
                    _fileAccess.DeleteFile(interviewerHelpTempFilePath);
                }
            }
            catch (UnauthorizedAccessException)
            {
                _log.Error("Error storing temporary Capi Interview Data, file in use");
            }
            catch(Exception ex)
            {
                _log.Error(ex, "Error storing temporary Capi Interview Data");
            }
        }

	    private byte[] GetSerializedTempInterviewData()
	    {
            var domainTempStoragePath = _pathProvider.GetDomainInterviewTempDataPath(_currentUser.DomainId);

		    var interviewerTempFilePath = GetInterviewerTempFilePath(domainTempStoragePath, _currentUser.InterviewerId);
            var interviewerHelpTempFilePath = GetInterviewerHelpTempFilePath(domainTempStoragePath, _currentUser.InterviewerId);

            // An aside copy with no current file means a store stopped mid-swap, so the previous
            // copy is restored as current before reading.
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

		public InterviewTempData GetInterviewTempData()
		{
			if (!IsInterviewAutomatedStoringEnabled)
			{
				return null;
			}

            var serializedInterviewData = GetSerializedTempInterviewData();

            // Both null and empty data mean there is nothing to resume.
            if (serializedInterviewData == null || serializedInterviewData.Length == 0)
            {
                return null;
            }

            var bf = new BinaryFormatter();
            using (var ms = new MemoryStream(serializedInterviewData))
            {
                // The binder is set before Deserialize so that type resolution goes through
                // InterviewTempDataBinder.
                bf.Binder = new InterviewTempDataBinder();
                var result = bf.Deserialize(ms) as InterviewTempData;

                // Flags the loaded data as a resumed interview for callers.
                result.IsInterviewingResuming = true;

                return result;
            }
        }

        /// <summary>
        /// Reads only "&lt;id&gt;.txt", not the aside copy, and is not gated by the setting.
        /// </summary>
        public DateTime InterviewTempDataLastWriteTimeUtc
	    {
            get
            {
                var interviewerTempFilePath = GetInterviewerTempFilePath(_pathProvider.GetDomainInterviewTempDataPath(_currentUser.DomainId), _currentUser.InterviewerId);
                return _fileAccess.GetLastWriteTimeUtc(interviewerTempFilePath);
            }
	    }

        /// <summary>
        /// Refuses any type name other than InterviewTempData's full name with a
        /// SerializationException. For the allowed name, it loads the assembly named in the stream
        /// to resolve the type.
        /// </summary>
        private sealed class InterviewTempDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName != typeof(InterviewTempData).FullName)
                {
                    throw new SerializationException("Only InterviewTempData is allowed");
                }

                return Assembly.Load(assemblyName).GetType(typeName);
            }
        }

        /// <summary>
        /// Deletes both files of the current interviewer. The domain folder is removed only if no
        /// files remain, so other interviewers' data in that domain is kept.
        /// </summary>
        public void DeleteCurrentInterviewerTempInterviewData()
		{
            if (!IsInterviewAutomatedStoringEnabled)
            {
                return;
            }
            _log.Debug("Interview writer - Deleting temp interview data for interviewer");

            var filePathDomainTempData = _pathProvider.GetDomainInterviewTempDataPath(_currentUser.DomainId);

            var filePathInterviewerTempData = GetInterviewerTempFilePath(filePathDomainTempData, _currentUser.InterviewerId);
            if (_fileAccess.FileExists(filePathInterviewerTempData))
            {
                _fileAccess.DeleteFile(filePathInterviewerTempData);
            }

            var filePathDomainTempHelpData = GetInterviewerHelpTempFilePath(filePathDomainTempData, _currentUser.InterviewerId);
            if (_fileAccess.FileExists(filePathDomainTempHelpData))
            {
                _fileAccess.DeleteFile(filePathDomainTempHelpData);
            }

            if (_fileAccess.FolderExists(filePathDomainTempData) && !_fileAccess.GetFiles(filePathDomainTempData).Any())
            {
                _fileAccess.DeleteFolder(filePathDomainTempData, true);
            }
        }

        /// <summary>
        /// Not gated by the setting. Returns true if either the current file or the aside copy
        /// exists, matching what GetSerializedTempInterviewData can recover.
        /// </summary>
        public bool IsTempCapiInterviewDataPresent()
        {
            var domainTempStoragePath = _pathProvider.GetDomainInterviewTempDataPath(_currentUser.DomainId);

            var interviewerTempFilePath = GetInterviewerTempFilePath(domainTempStoragePath, _currentUser.InterviewerId);
            var interviewerHelpTempFilePath = GetInterviewerHelpTempFilePath(domainTempStoragePath, _currentUser.InterviewerId);

            return _fileAccess.FileExists(interviewerTempFilePath) || _fileAccess.FileExists(interviewerHelpTempFilePath);
        }

        /// <summary>
        /// Clean up the whole folder in this case, in case
        /// structure has changed and some file might be lying around uncleaned.
        /// Only called when 'automated storing' is disabled, and since at startup.
        /// </summary>
        public void DeleteAllTempCapiInterviewData()
        {
            if (IsInterviewAutomatedStoringEnabled)
            {
                return;
            }
            _log.Debug("Interview writer - Deleting all temp interview data since 'Interview automated storing' is enabled.");

            // Deletes the temp root itself, covering every domain and every interviewer.
            _fileAccess.DeleteFolder(_pathProvider.InterviewTempDataPath, true);
        }
	    
        /// <summary>
        /// Example: id "abc" gives "&lt;folder&gt;/abc.txt", and "abc_new" gives
        /// "&lt;folder&gt;/abc_new.txt".
        /// </summary>
        internal static string GetInterviewerTempFilePath(string domainTempStoragePath, string interviewerId)
	    {
            return Path.Combine(domainTempStoragePath, interviewerId + ".txt");
        }

        /// <summary>
        /// Example: id "abc" gives "&lt;folder&gt;/abc_temp.txt".
        /// </summary>
        internal static string GetInterviewerHelpTempFilePath(string domainTempStoragePath, string interviewerId)
        {
            return Path.Combine(domainTempStoragePath, interviewerId + "_temp.txt");
        }

        /// <summary>
        /// The target is created through IFileAccess and filled by EncryptAsync using the current
        /// user's key. Both streams are disposed once encryption completes.
        /// </summary>
        private async Task WriteAndEncryptFileAsync(string interviewerTempFilePath, byte[] interviewTempData)
		{
            using (var unencryptedFile = new MemoryStream(interviewTempData))
            {
                using (var encryptedFile = _fileAccess.Create(interviewerTempFilePath))
                {
                    await _encryptionFacade.EncryptAsync(_currentUser.EncryptionKey, unencryptedFile, encryptedFile).ConfigureAwait(false);
                }
            }
        }


        /// <summary>
        /// Decrypts the whole file into memory with the current user's key, so reading needs the
        /// same user key that wrote the file.
        /// </summary>
        private byte[] DecryptFile(string interviewerTempFilePath)
		{
            using (var encryptedFile = _fileAccess.OpenRead(interviewerTempFilePath))
            {
                using (var unencryptedFile = new MemoryStream())
                {
                    _encryptionFacade.Decrypt(_currentUser.EncryptionKey, encryptedFile, unencryptedFile);
                    return unencryptedFile.ToArray();
                }
            }
		}

        /// <summary>
        /// Returning null gives this remoting object an unlimited lease, so it is not disconnected
        /// after idle time while used across application domains.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
	}
}
