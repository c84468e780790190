/*
 * Uploads every file in the current domain's vault folder to the vaulted-files service and removes
 * the folders it empties. The domain vault folder holds one subfolder per survey, named by survey
 * id. Survey folders are processed in parallel, and so are the files within each one. Each file is
 * deleted only after its own upload succeeds, and a survey folder only once no files remain in it.
 * The domain folder, and then the vault root, are deleted only when they have no subfolders.
 * Failures are logged at the file, survey and command level and never thrown, so a failed file
 * stays on disk and keeps its folders in place.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Threading;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("UploadDomainVaultFolder")]
    internal sealed class UploadDomainVaultFolderCmdlet : CmdletBaseAsync
    {
        private readonly IVaultedFilesClient _vaultedFilesClient;

        private readonly ILogger _log;

        private readonly IFileAccess _fileAccess;

        private readonly IPathProvider _pathProvider;

        private readonly ISyncPlugin _syncPlugin;

        private readonly IParallelHandler _parallelHandler;

        private readonly ICurrentUser _currentUser;

        public UploadDomainVaultFolderCmdlet(ILogger log, IVaultedFilesClient vaultedFilesClient, IFileAccess fileAccess, IPathProvider pathProvider, ISyncPluginProvider syncPluginProvider,
                                             IParallelHandler parallelHandler, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(vaultedFilesClient, nameof(vaultedFilesClient));
            Ensure.ArgumentNotNull(fileAccess, nameof(fileAccess));
            Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
            Ensure.ArgumentNotNull(syncPluginProvider, nameof(syncPluginProvider));
            Ensure.ArgumentNotNull(parallelHandler, nameof(parallelHandler));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            this._log = log.ForContext(this.GetType());
            this._vaultedFilesClient = vaultedFilesClient;
            this._fileAccess = fileAccess;
            this._pathProvider = pathProvider;
            // The plugin is read once here, so the cmdlet uses whichever plugin was current when
            // it was constructed.
            this._syncPlugin = syncPluginProvider.CurrentSyncPlugin;
            this._parallelHandler = parallelHandler;
            this._currentUser = currentUser;
        }

        protected override async Task ExecuteAsync()
        {
            try
            {
                var domainId = this._currentUser.DomainId;
                var domainVaultFolder = this._pathProvider.PathForDomainVaultFolder(domainId);
                // Returns before notifying the UI when the folder is missing or has no survey
                // subfolders. A domain folder holding only loose files is therefore skipped too.
                if (!this._fileAccess.FolderExists(domainVaultFolder) ||
                    !this._fileAccess.GetFolders(domainVaultFolder).Any())
                {
                    return;
                }

                this._syncPlugin.NotifyUiUploadMessage("vaulted files", string.Empty, false);

                await this.UploadDomainVaultedFilesAsync(domainVaultFolder).ConfigureAwait(false);
                // Runs after all parallel uploads finish, and removes the folder only if every
                // survey folder was cleared.
                this.DeleteDomainVaultedFolder(domainVaultFolder);
            }
            catch (Exception ex)
            {
                this._log.Error(ex, "An error occurred while uploading the domain vaulted files");
            }
        }

        private async Task UploadDomainVaultedFilesAsync(string domainVaultFolder)
        {
            // The folder list is taken once, so folders created during the run are not visited.
            var surveyVaultFolders = this._fileAccess.GetFolderLocations(domainVaultFolder).ToList();

            await this._parallelHandler.ExecuteAsync(surveyVaultFolders, async folder =>
            {
                await this.UploadSurveyVaultedFilesAsync(folder).ConfigureAwait(false);
            }, this.CancellationToken).ConfigureAwait(false);
        }

        internal async Task UploadSurveyVaultedFilesAsync(string surveyVaultFolder)
        {
            // The survey id is the folder's last path segment; a folder ending in "abc123" gives
            // survey id "abc123".
            var surveyId = Path.GetFileName(surveyVaultFolder);
            var vaultedFilePaths = this._fileAccess.GetFiles(surveyVaultFolder).ToList();

            try
            {
                await this._parallelHandler.ExecuteAsync(vaultedFilePaths, async filePath =>
                {
                    await this.UploadFileAsync(filePath, surveyId).ConfigureAwait(false);
                }, this.CancellationToken).ConfigureAwait(false);

                // Listed again after the uploads, because UploadFileAsync deletes each file it
                // sends. Any file still present means a failed upload, so the folder is kept.
                if (!this._fileAccess.GetFiles(surveyVaultFolder).Any())
                {
                    this._fileAccess.DeleteFolder(surveyVaultFolder, false);
                }
            }
            catch (Exception ex)
            {
                // Catches errors from listing, the parallel run or the folder deletion, so one
                // survey's failure does not stop the others.
                this._log.WithCustomProperty("surveyId", surveyId)
                         .Error(ex, "Error uploading vaulted files for survey");
            }
        }

        /// <summary>
        /// Posts the file's bytes unchanged, along with its name and the interviewer, domain,
        /// survey and sync session ids, and then deletes it. Signature files in the folder are
        /// posted like any other file. Any failure, including one in the delete, is logged and
        /// swallowed.
        /// </summary>
        internal async Task UploadFileAsync(string filePath, string surveyId)
        {
            var domainId = this._currentUser.DomainId;
            var interviewerId = this._currentUser.InterviewerId;
            var fileName = Path.GetFileName(filePath).NullAsEmpty();

            try
            {
                using (var readStream = this._fileAccess.OpenRead(filePath))
                {
                    await this._vaultedFilesClient.PostAsync(fileName, interviewerId, domainId,
                                                             surveyId, this._currentUser.SyncSessionId, new FileParameter(readStream),
                                                             this.CancellationToken)
                        .ConfigureAwait(false);
                }

                // Outside the using block, so the read stream is closed before the file is
                // deleted.
                this._fileAccess.DeleteFile(filePath);
            }
            catch (Exception ex)
            {
                this._log.WithCustomProperty("surveyId", surveyId)
                    .WithCustomProperty("fileName", fileName)
                    .Error(ex, "Error uploading vaulted file for survey");
            }
        }

        /// <summary>
        /// Deletes the domain vault folder only if it still exists and has no survey subfolders
        /// left. The vault root is then removed as well, if it is left with no subfolders.
        /// </summary>
        private void DeleteDomainVaultedFolder(string domainVaultFolder)
        {
            if (!this._fileAccess.FolderExists(domainVaultFolder) ||
                this._fileAccess.GetFolders(domainVaultFolder).Any())
            {
                return;
            }

            this._fileAccess.DeleteFolder(domainVaultFolder, true);

            var vaultFolder = this._pathProvider.VaultPath;
            if (this._fileAccess.FolderExists(vaultFolder) &&
                !this._fileAccess.GetFolders(vaultFolder).Any())
            {
                this._fileAccess.DeleteFolder(vaultFolder, true);
            }
        }
    }
}
