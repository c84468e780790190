/*
 * Uploads the files vaulted per survey under the current domain's vault folder and removes what
 * was uploaded. Execute checks that the domain folder has subfolders, shows an upload message,
 * hands every survey subfolder to the parallel handler, and each subfolder again hands its files
 * to the parallel handler, one upload per file. The subfolder name serves as the survey id. Errors
 * are logged and swallowed per file, per survey folder and for the whole run, so a failed file
 * stays on disk, keeps its folders alive and does not stop the others.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Communication;
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Plugins;
    using Nfield.Capi.Client.Core.Threading;
    using Nfield.Capi.Client.Core.Utilities;
    using TordeRia;
    using TordeRia.Logging;
    using Serilog;

    [CmdletDefinition(CmdletNames.UploadDomainVaultFolder)]
    internal sealed class UploadDomainVaultFolderCmdlet : CmdletBase
    {
        private readonly IClientSession _clientSession;
        private readonly ILogger _log;
        private readonly IFileAccess _fileAccess;
        private readonly IPathProvider _pathProvider;
        private readonly ISyncPlugin _syncPlugin;
        private readonly IParallelHandler _parallelHandler;

        public UploadDomainVaultFolderCmdlet(
            ILogger log,
            IClientSessionProvider clientSessionProvider,
            IFileAccess fileAccess,
            IPathProvider pathProvider,
            IParallelHandler parallelHandler,
            ISyncPluginProvider syncPluginProvider)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(parallelHandler, "parallelHandler");
            Ensure.ArgumentNotNull(syncPluginProvider, "syncPluginProvider");

            _log = log.ForContext(GetType());
            _clientSession = clientSessionProvider.CurrentSession;
            _fileAccess = fileAccess;
            _pathProvider = pathProvider;
            _parallelHandler = parallelHandler;
            _syncPlugin = syncPluginProvider.CurrentSyncPlugin;
        }

        protected override void Execute()
        {
            try
            {
                var domainId = CurrentUser.Current.DomainId;
                var domainVaultPath = _pathProvider.PathForDomainVaultFolder(domainId);

                // A missing domain folder or one with no subfolders ends the run before any UI
                // message is shown.
                if (!_fileAccess.FolderExists(domainVaultPath) || !_fileAccess.GetFolders(domainVaultPath).Any())
                {
                    return;
                }

                _syncPlugin.NotifyUiUploadMessage("vaulted files", string.Empty, false);

                // Uploading comes first so that the delete step below only finds folders that the
                // uploads have emptied.
                UploadDomainVaultedFiles(domainVaultPath);
                DeleteDomainVaultedFolder(domainVaultPath);
            }
            catch (Exception ex)
            {
                _log.Error(ex, "An error occurred while uploading the domain vaulted files");
            }
        }

        private void UploadDomainVaultedFiles(string domainVaultFolder)
        {
            // The folder list is materialised before the parallel handler walks it.
            var vaultedSurveyFolders = _fileAccess.GetFolderLocations(domainVaultFolder).ToList();

            Action<string> processDelegate = this.UploadSurveyVaultedFiles;
            this._parallelHandler.Execute(vaultedSurveyFolders, processDelegate);
        }

        internal void UploadSurveyVaultedFiles(string surveyVaultFolder)
        {
            // The last path segment is the survey id, so ".../D1/S42" uploads under survey "S42".
            var surveyId = Path.GetFileName(surveyVaultFolder);
            // This listing runs outside the try below, so an error here travels through the
            // parallel handler to the catch in Execute.
            var filePaths = _fileAccess.GetFiles(surveyVaultFolder).ToList();
            try
            {
                Action<string> processDelegate = (filePath) => UploadFile(filePath, surveyId);
                this._parallelHandler.Execute(filePaths, processDelegate);

                // Files are listed again after the uploads; only when every file was uploaded and
                // deleted is the survey folder removed, non-recursively.
                if (!_fileAccess.GetFiles(surveyVaultFolder).Any())
                {
                    _fileAccess.DeleteFolder(surveyVaultFolder, false);
                }
            }
            catch (Exception ex)
            {
                _log.WithCustomProperty("SurveyId", surveyId)
                    .Error(ex, "Error uploading vaulted files for survey");
            }
        }

        internal void UploadFile(string filePath, string surveyId)
        {
            var domainId = CurrentUser.Current.DomainId;
            var interviewerId = CurrentUser.Current.InterviewerId;
            // The file name is sent both in the query string and as the upload name.
            var name = Path.GetFileName(filePath).NullAsEmpty();

            try
            {
                var resource = string.Format(CultureInfo.InvariantCulture, "VaultedFiles/?domainId={0}&surveyId={1}&clientInterviewerId={2}&fileName={3}&syncSessionId={4}", domainId, surveyId, interviewerId, name, CurrentUser.Current.SyncSessionId);

                using (var stream = _fileAccess.OpenRead(filePath))
                {
                    // The read stream is closed by the using before the file is deleted below.
                    _clientSession.UploadStream(resource, name, stream);
                }

                // Deletion happens only after UploadStream returns without throwing, so a failed
                // upload leaves the file for a later run.
                _fileAccess.DeleteFile(filePath);
            }
            catch (Exception ex)
            {
                _log.WithCustomProperty("SurveyId", surveyId)
                    .WithCustomProperty("Filename", name)
                    .Error(ex, "Error uploading vaulted file for survey");
            }
        }

        private void DeleteDomainVaultedFolder(string domainVaultFolder)
        {
            // The domain folder is removed only when no survey folder is left, meaning every
            // survey folder was emptied and deleted above.
            if (!_fileAccess.FolderExists(domainVaultFolder) || _fileAccess.GetFolders(domainVaultFolder).Any())
            {
                return;
            }

            // Domain folder can be deleted (with recursive) so that its subfolders are also deleted
            _fileAccess.DeleteFolder(domainVaultFolder, true);

            // The Vaults folder (parent folder of all domain folders) can be deleted if there are no more domain folders 
            // because there is no more survey folder or vaulted file to upload
            var vaultFolder = this._pathProvider.VaultPath;
            // The shared vault root is removed only when no domain folder of any domain remains
            // under it.
            if (_fileAccess.FolderExists(vaultFolder) && !_fileAccess.GetFolders(vaultFolder).Any())
            {
                // Vault folder has no subfolder, hence passing "true" or "false" won't matter
                _fileAccess.DeleteFolder(vaultFolder, true);
            }
        }               
    }
}
