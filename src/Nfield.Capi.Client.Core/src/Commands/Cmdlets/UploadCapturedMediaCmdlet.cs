/*
 * Uploads a survey's encrypted captured-media files, each with its HMAC signature when one exists,
 * and then removes or vaults the local copies. ExecuteAsync lists the survey's files once.
 * GetMediaFilesSignatures then reads every ".hmac512" file into the shared _signatures map, and
 * only after that are the media files handed to the parallel handler. This order matters because
 * ProcessDelegateAsync, UploadFileAsync and DeleteRemainingLocalFiles all read that map
 * concurrently. Each file name is split at its first underscore into an interview id and a
 * remaining name, and only files whose interview id is a key of the parameters' dictionary are
 * sent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Core.Threading;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;
using StreamExtensions = Nfield.Capi.Client.Core.Utilities.StreamExtensions;
using FileAccessExtensions = Nfield.Capi.Client.Core.Utilities.FileAccessExtensions;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("UploadCapturedMedia")]
    internal sealed class UploadCapturedMediaCmdlet : CmdletBaseAsync<UploadCapturedMediaParameters>
    {
        private readonly ICapturedMediaClient _capturedMediaClient;

        private readonly ILogger _log;

        private readonly IFileAccess _fileAccess;

        private readonly IPathProvider _pathProvider;

        private readonly IEncryptionFacade _encryptionFacade;

        private readonly IParallelHandler _parallelHandler;

        private readonly IProgressBar _progressBar;

        private readonly ICurrentUser _currentUser;

        /// <summary>
        /// Maps a media file name to the Base64 content of its signature file. For example,
        /// "i42_photo.jpg.hmac512" is stored under "i42_photo.jpg", which is exactly
        /// Path.GetFileName of the media file it signs. Keys are compared ordinally, so names
        /// differing only in case are distinct entries.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _signatures = new ConcurrentDictionary<string, string>(StringComparer.Ordinal);

        public UploadCapturedMediaCmdlet(ILogger log, ICapturedMediaClient capturedMediaClient, IFileAccess fileAccess, IPathProvider pathProvider, IEncryptionFacade encryptionFacade,
                                         IParallelHandler parallelHandler, IProgressBar progressBar, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(capturedMediaClient, nameof(capturedMediaClient));
            Ensure.ArgumentNotNull(fileAccess, nameof(fileAccess));
            Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
            Ensure.ArgumentNotNull(encryptionFacade, nameof(encryptionFacade));
            Ensure.ArgumentNotNull(parallelHandler, nameof(parallelHandler));
            Ensure.ArgumentNotNull(progressBar, nameof(progressBar));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            this._log = log.ForContext(this.GetType());
            this._capturedMediaClient = capturedMediaClient;
            this._fileAccess = fileAccess;
            this._pathProvider = pathProvider;
            this._encryptionFacade = encryptionFacade;
            this._parallelHandler = parallelHandler;
            this._progressBar = progressBar;
            this._currentUser = currentUser;
        }

        protected override async Task ExecuteAsync(UploadCapturedMediaParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            var surveyId = parameters.SurveyId;
            var interviews = parameters.Interviews;

            this._log.WithCustomProperty("surveyId", surveyId)
                .Debug("Uploading media files for survey");

            // Materialised once so that the signature pass and the upload pass see the same set of
            // files.
            var capturedMediaFiles = this._fileAccess.GetCapturedMediaFileLocations(this._pathProvider.CapturedMediaPath, surveyId).ToList();

            // Must complete before uploads start, because UploadFileAsync looks up each file's
            // signature in _signatures.
            this.GetMediaFilesSignatures(capturedMediaFiles);

            await this.UploadMediaFilesAsync(capturedMediaFiles, interviews, surveyId).ConfigureAwait(false);
        }

        /// <summary>
        /// Fills _signatures from the signature files in the list and passes over every other file.
        /// When a second signature with the same name arrives, the first content is kept and the
        /// clash is logged, noting whether the two contents match; nothing is thrown.
        /// </summary>
        private void GetMediaFilesSignatures(List<string> capturedMediaFiles)
        {
            Ensure.ArgumentNotNull(capturedMediaFiles, nameof(capturedMediaFiles));

            foreach (var file in capturedMediaFiles)
            {
                // GetInfo's outputs are unused here; the call only requires the interviewId_name
                // shape, so signature files without an underscore are never loaded.
                if (GetInfo(file, out var interviewId, out var fileNameArgument) &&
                    Path.GetExtension(file).OrdinalEquals(".hmac512"))
                {
                    using (var fileStream = this._fileAccess.OpenRead(file))
                    {
                        var fileName = Path.GetFileNameWithoutExtension(file);
                        // The whole signature file is read and Base64-encoded; this string is what
                        // UploadFileAsync later passes as the HMAC.
                        var fileContent = Convert.ToBase64String(fileStream.ToByteArray());
                        // TryAdd succeeding is the normal path; failure means a signature with the
                        // same name without extension was already stored.
                        if (fileName != null && this._signatures.TryAdd(fileName, fileContent))
                        {
                            continue;
                        }

                        // fileName is null only for a null path; otherwise TryGetValue fetches the
                        // earlier content so the log can compare the two.
                        if (fileName == null || !this._signatures.TryGetValue(fileName, out var content))
                        {
                            this._log.WithCustomProperty("file", file)
                                .Error("Error in UploadingCapturedMedia. File name is empty");
                            continue;
                        }

                        var errorMessage = content == fileContent ? "Files content is identical" : "Files content is different";
                        // Joins with ";" every listed path containing the clashing name, so the
                        // log shows all candidates for the duplicate.
                        var capturedMediaFilesString = string.Join(";", capturedMediaFiles.Where(x => x.ContainsSubstring(fileName)));
                        this._log.WithCustomProperty("file", file)
                            .WithCustomProperty("capturedMediaFiles", capturedMediaFilesString)
                            .WithCustomProperty("errorMessage", errorMessage)
                            .UnexpectedError("Error in UploadingCapturedMedia. There was an error adding the file into the signature dictionary.");
                    }
                }
            }
        }

        /// <summary>
        /// Runs ProcessDelegateAsync for each file under the cmdlet's cancellation token. If the
        /// resulting exception has an inner exception, that inner one is rethrown through
        /// ExceptionDispatchInfo so it keeps its original stack trace; otherwise the exception is
        /// rethrown unchanged.
        /// </summary>
        private async Task UploadMediaFilesAsync(List<string> capturedMediaFiles, IDictionary<string, bool> interviews, string surveyId)
        {
            try
            {
                await this._parallelHandler.ExecuteAsync(capturedMediaFiles, async file =>
                {
                    await this.ProcessDelegateAsync(interviews, surveyId, file).ConfigureAwait(false);
                }, this.CancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }

                throw;
            }
        }

        /// <summary>
        /// Uploads one file, then cleans up locally; files rejected by CanUploadFiles return
        /// quietly. An EncryptionKeyInvalidException is logged and ends in a move to the vault
        /// without rethrowing, so the other files carry on. Any other exception is logged and
        /// rethrown.
        /// </summary>
        internal async Task ProcessDelegateAsync(IDictionary<string, bool> interviews, string surveyId, string file)
        {
            if (!CanUploadFiles(interviews, file, out var interviewId, out var fileNameArgument))
            {
                return;
            }

            try
            {
                // Full name with extension, e.g. "i42_photo.jpg", which is the key its signature
                // was stored under.
                var tmpfileName = Path.GetFileName(file).NullAsEmpty();
                await this.UploadFileAsync(file, surveyId, interviewId, fileNameArgument, tmpfileName).ConfigureAwait(false);

                // Reached only after a successful post, so a failed upload leaves the local file
                // where it is.
                this.DeleteRemainingLocalFiles(interviews, interviewId, file, tmpfileName);
            }
            catch (EncryptionKeyInvalidException ex)
            {
                this._log.WithCustomProperty("file", file)
                         .WithCustomProperty("Message", ex.Message)
                         .UnexpectedError("UploadingCapturedMedia loop iteration in file encountered error. File will be moved to a vault folder");

                var fileName = Path.GetFileName(file).NullAsEmpty();

                // The destination is the survey's vault folder plus the file's own name, so the
                // file keeps its name inside the vault.
                var vaultFolder = Path.Combine(this._pathProvider.PathForSurveyVaultFolder(this._currentUser.DomainId, surveyId), fileName);
                this._fileAccess.MoveFile(file, vaultFolder);

                // The signature is the same path with ".hmac512" appended; it is moved only if one
                // was read, which keeps the pair together in the vault.
                if (this._signatures.ContainsKey(fileName))
                {
                    var signature = file + ".hmac512";
                    var signatureVaulted = vaultFolder + ".hmac512";
                    this._fileAccess.MoveFile(signature, signatureVaulted);
                }
            }
            catch (Exception ex)
            {
                this._log.WithCustomProperty("file", file)
                         .Error(ex, "UploadingCapturedMedia loop iteration in file encountered error.");
                // Rethrown so the failure reaches the parallel handler and, through
                // UploadMediaFilesAsync, the caller.
                throw;
            }
        }

        /// <summary>
        /// The indexer cannot miss here, because CanUploadFiles already confirmed the key. When the
        /// interview's flag is false, the media file is deleted, along with its signature file if
        /// one was read; when the flag is true, both stay on disk.
        /// </summary>
        private void DeleteRemainingLocalFiles(IDictionary<string, bool> interviews, string interviewId, string file, string tmpfileName)
        {
            if (!interviews[interviewId])
            {
                this._fileAccess.DeleteFile(file);
                if (this._signatures.ContainsKey(tmpfileName))
                {
                    this._fileAccess.DeleteFile(file + ".hmac512");
                }
            }
        }

        /// <summary>
        /// fileName is the part of the name after the interview id, not the full file name.
        /// fileHmac stays null when no signature was read. A fresh GUID in "N" format (32 hex
        /// digits, no hyphens) is generated on every call.
        /// </summary>
        private async Task UploadFileAsync(string file, string surveyId, string interviewId, string fileName, string tempFileName)
        {
            string fileHmac = null;
            if (this._signatures.ContainsKey(tempFileName))
            {
                fileHmac = this._signatures[tempFileName];
            }

            var fileNameArgument = Guid.NewGuid().ToString("N");
            using (var readStream = this._fileAccess.OpenRead(file))
            using (var decryptedStream = new MemoryStream())
            {
                // The file is decrypted fully into memory with the current user's key, so memory
                // use grows with the file's size.
                this._encryptionFacade.Decrypt(this._currentUser.EncryptionKey, readStream, decryptedStream);
                // The stream is rewound after writing; without this the post would read from the
                // end and send no bytes.
                decryptedStream.Position = 0;
                var streamLength = decryptedStream.Length;
                // Progress is reported as 0 before the post and as the decrypted byte count after
                // it, with no updates in between.
                this._progressBar.OnUploadFileProgress(0);

                await this._capturedMediaClient
                    .PostAsync(surveyId, interviewId, fileName, fileHmac, null, fileNameArgument, new FileParameter(decryptedStream), this.CancellationToken)
                    .ConfigureAwait(false);
                this._progressBar.OnUploadFileProgress(streamLength);
            }
        }

        /// <summary>
        /// Returns true only for a name with an underscore whose interview id is a key of the
        /// dictionary and whose extension is not ".hmac512". The out values are still filled by
        /// GetInfo when a later check returns false.
        /// </summary>
        private static bool CanUploadFiles(IDictionary<string, bool> interviews, string file, out string interviewId, out string fileNameArgument)
        {
            if (!GetInfo(file, out interviewId, out fileNameArgument))
            {
                return false;
            }

            if (!interviews.ContainsKey(interviewId))
            {
                return false;
            }

            // ignore .hmac512 signature files
            if (Path.GetExtension(file).OrdinalEquals(".hmac512"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses only the file name, so underscores in directory names have no effect. For example,
        /// "i42_photo_1.jpg" gives interviewId "i42" and composedFileName "photo_1.jpg", because
        /// the remaining pieces are rejoined with "_". A name with no underscore returns false with
        /// both outputs empty.
        /// </summary>
        private static bool GetInfo(string fileName, out string interviewId, out string composedFileName)
        {
            interviewId = string.Empty;
            composedFileName = string.Empty;

            var tmpfileName = Path.GetFileName(fileName);
            if (tmpfileName == null)
            {
                return false;
            }

            var fileNameArray = tmpfileName.Split('_');
            if (fileNameArray.Length < 2)
            {
                return false;
            }

            interviewId = fileNameArray[0];
            composedFileName = string.Join("_", fileNameArray.Skip(1));

            return true;
        }
    }
}
