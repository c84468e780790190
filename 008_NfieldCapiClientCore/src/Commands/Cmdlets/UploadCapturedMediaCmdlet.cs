/*
 * Uploads the captured media files of one survey to the server. Execute lists the files on disk
 * and first loads every '.hmac512' signature file into _signatures, keyed by the name of the media
 * file it belongs to. It then uploads the remaining media files in parallel through
 * ProcessDelegate. Each media file is decrypted with the current user's key, posted with its
 * signature when one was loaded, and deleted locally afterwards unless its interview is marked to
 * be kept. A file whose key is invalid is moved to the survey's vault folder and the run
 * continues; any other failure is rethrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Web;
using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Core.Utilities;
using Nfield.Capi.Client.Core.Threading;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("UploadCapturedMedia")]
    internal sealed class UploadCapturedMediaCmdlet : CmdletBase<UploadCapturedMediaParameters>
    {
        private readonly IClientSession _clientSession;
        private readonly ILogger _log;
        private readonly IFileAccess _fileAccess;
        private readonly IPathProvider _pathProvider;
        private readonly IEncryptionFacade _encryptionFacade;
        private readonly IParallelHandler _parallelHandler;

        /// <summary>
        /// Maps a media file name such as 'i1_photo.jpg' to the Base64 text of its signature file
        /// 'i1_photo.jpg.hmac512'. It is filled in one pass before the parallel uploads, which only
        /// read it.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _signatures = new ConcurrentDictionary<string, string>(StringComparer.Ordinal);

        public UploadCapturedMediaCmdlet(ILogger log, IClientSessionProvider clientSessionProvider, IFileAccess fileAccess, IPathProvider pathProvider, IEncryptionFacade encryptionFacade, IParallelHandler parallelHandler)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(encryptionFacade, "encryptionFacade");
            Ensure.ArgumentNotNull(parallelHandler, "parallelHandler");

            _log = log.ForContext(GetType());
            _clientSession = clientSessionProvider.CurrentSession;
            _fileAccess = fileAccess;
            _pathProvider = pathProvider;
            _encryptionFacade = encryptionFacade;
            _parallelHandler = parallelHandler;
        }

        protected override void Execute(UploadCapturedMediaParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            var surveyId = parameters.SurveyId;
            var interviews = parameters.Interviews;

            _log.WithCustomProperty("SurveyId", surveyId).Debug("Uploading media files for survey");
            
            var capturedMediaFiles = _fileAccess.GetCapturedMediaFileLocations(_pathProvider.CapturedMediaPath, surveyId).ToList();
            
            // Signatures must be loaded before uploading, because GetUploadAddress and both
            // cleanup paths look them up.
            GetMediaFilesSignatures(capturedMediaFiles);

            UploadMediaFiles(capturedMediaFiles, interviews, surveyId);
        }

        private void GetMediaFilesSignatures(List<string> capturedMediaFiles)
        {
            Ensure.ArgumentNotNull(capturedMediaFiles, "capturedMediaFiles");

            foreach (var file in capturedMediaFiles)
            {
                string interviewId;
                string surveyFileName;

                // Files whose name has no underscore are ignored here, just as they are skipped
                // during upload.
                if (!GetInfo(file, out interviewId, out surveyFileName)) continue;

                if (!Path.GetExtension(file).OrdinalEquals(".hmac512")) continue;

                using (var stream = _fileAccess.OpenRead(file))
                {
                    // Dropping the '.hmac512' extension gives the media file's name, the same key
                    // used later. For example, 'i1_photo.jpg.hmac512' becomes 'i1_photo.jpg'.
                    var fileName = Path.GetFileNameWithoutExtension(file);
                    var signature = Convert.ToBase64String(stream.ToByteArray());
                    // The first signature stored for a name wins. A later file with the same name
                    // is not stored; it is only logged, with a note saying whether its content
                    // matches the stored signature.
                    if (_signatures.TryAdd(fileName, signature))
                    {
                        continue;
                    }

                    string localSignature;
                    if (fileName == null ||  !_signatures.TryGetValue(fileName, out localSignature))
                    {
                        _log.WithCustomProperty("File", file).Error("Error in UploadingCapturedMedia. File name is empty");
                        continue;
                    }

                    var message = localSignature == signature ? "Files content is identical" : "Files content is different";
                    // Every listed path that contains the name is logged together, to show where
                    // the duplicate files lie.
                    var allFilesParams = string.Join(";", capturedMediaFiles.Where(x => x.Contains(fileName)));

                    _log.WithCustomProperty("File", file).WithCustomProperty("CapturedMediaFiles", allFilesParams).
                         WithCustomProperty("Message", message).UnexpectedError("Error in UploadingCapturedMedia. There was an error adding the file into the signature dictionary.");
                }
            }
        }

        private void UploadMediaFiles(List<string> capturedMediaFiles, IDictionary<string, bool> interviews, string surveyId)
        {
            try
            {
                _parallelHandler.Execute(capturedMediaFiles, file =>
                {
                    ProcessDelegate(interviews, surveyId, file);
                });
            }
            catch (Exception e)
            {
                // When the exception from the parallel handler wraps another one, the inner
                // exception is rethrown with its original stack trace.
                if (e.InnerException != null)
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal void ProcessDelegate(IDictionary<string, bool> interviews, string surveyId, string file)
        {
            string interviewId;
            string fileNameArgument;

            // Signature files, files of interviews not in the dictionary, and names without an
            // underscore are skipped silently.
            if (!CanUploadFiles(interviews, file, out interviewId, out fileNameArgument))
                return;

            try
            {
                var tmpfileName = Path.GetFileName(file).NullAsEmpty();

                var address = GetUploadAddress(surveyId, interviewId, fileNameArgument, tmpfileName);

                UploadFile(file, address, tmpfileName);

                // Local deletion happens only after UploadFile has returned, so a failed upload
                // leaves the file in place.
                DeleteRemainingLocalFiles(interviews, interviewId, file, tmpfileName);
            }
            catch (EncryptionKeyInvalidException e)
            {
                // An invalid key does not end the run. The media file, and its signature file when
                // one was loaded, are moved into the survey's vault folder for the current domain,
                // and the exception is not rethrown.
                _log.WithCustomProperty("File", file).WithCustomProperty("Message", e.Message).UnexpectedError("UploadingCapturedMedia loop iteration in file encountered error. File will be moved to a vault folder");
                var tmpfileName = Path.GetFileName(file).NullAsEmpty();
                var vaultFilePath = Path.Combine(_pathProvider.PathForSurveyVaultFolder(CurrentUser.Current.DomainId, surveyId), tmpfileName);
                _fileAccess.MoveFile(file, vaultFilePath);
                
                if (_signatures.ContainsKey(tmpfileName))
                {
                    var oldSignaturePath = file + ".hmac512";
                    var vaultSignaturePath = vaultFilePath + ".hmac512";
                    _fileAccess.MoveFile(oldSignaturePath, vaultSignaturePath);
                }
            }

            catch (Exception e)
            {
                // Any other failure is logged with the file path and rethrown, which propagates
                // out through UploadMediaFiles.
                _log.WithCustomProperty("File", file).Error(e, "UploadingCapturedMedia loop iteration in file encountered error.");
                throw;
            }
        }

        private void DeleteRemainingLocalFiles(IDictionary<string, bool> interviews, string interviewId, string file, string tmpfileName)
        {
            // The dictionary value decides whether local files are kept: false deletes the media
            // file and its signature file, while true keeps both. The key is present because
            // CanUploadFiles already checked it.
            if (!interviews[interviewId])
            {
                _fileAccess.DeleteFile(file);

                if (_signatures.ContainsKey(tmpfileName))
                {
                    _fileAccess.DeleteFile(file + ".hmac512");
                }
            }
        }

        private void UploadFile(string file, string address, string tmpfileName)
        {
            using (var stream = _fileAccess.OpenRead(file))
            using (var result = new MemoryStream())
            {
                // The file on disk is encrypted, so it is decrypted fully into memory with the
                // current user's key. The position is reset to 0 so that the upload reads from the
                // start of the decrypted data rather than from its end.
                _encryptionFacade.Decrypt(CurrentUser.Current.EncryptionKey, stream, result);
                result.Position = 0;
                _clientSession.UploadStream(address, tmpfileName, result);
            }
        }

        private string GetUploadAddress(string surveyId, string interviewId, string fileNameArgument, string tmpfileName)
        {
            // An example result is 'CapturedMedia/?surveyId=s1&interviewId=i1&fileName=photo.jpg',
            // where the file name is the part after the interview id.
            var address = FormattableString.Invariant($"CapturedMedia/?surveyId={surveyId}&interviewId={interviewId}&fileName={fileNameArgument}");

            if(_signatures.ContainsKey(tmpfileName))
            {
                // Base64 text may contain '+', '/' and '=', so the signature is URL-encoded before
                // it goes into the query string.
                address += FormattableString.Invariant($"&signature={HttpUtility.UrlEncode(_signatures[tmpfileName])}");
            }

            // A fresh GUID in its 32-digit form without hyphens is appended to every request.
            address += FormattableString.Invariant($"&requestId={Guid.NewGuid().ToString("N")}");
            return address;
        }

        private static bool CanUploadFiles(IDictionary<string, bool> interviews, string file, out string interviewId, out string fileNameArgument)
        {
            if (!GetInfo(file, out interviewId, out fileNameArgument))
                return false;
            if (!interviews.ContainsKey(interviewId))
                return false;
            if (Path.GetExtension(file).OrdinalEquals(".hmac512"))
                return false;
            return true;
        }

        /// <summary>
        /// Splits the file name at underscores. The first part becomes the interview id, and the
        /// rest, rejoined with underscores, becomes the file name sent to the server; e.g.
        /// 'i1_photo_2.jpg' gives 'i1' and 'photo_2.jpg'. A name without an underscore returns
        /// false with both outputs empty.
        /// </summary>
        private static bool GetInfo(string fileName, out string interviewId, out string composedFileName)
        {
            interviewId = string.Empty;
            composedFileName = string.Empty;
            var name = Path.GetFileName(fileName);
            if (name == null)
                return false;
            var parts = name.Split('_');
            if (parts.Length < 2)
                return false;
            interviewId = parts[0];
            composedFileName = string.Join("_", parts.Skip(1));
            return true;
        }
    }
}
