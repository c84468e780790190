/*
 * Sends the unexpected-error logs of the current user's domain to the server as one zip, removes
 * the sent files and any emptied folders, and then asks the cmdlet invoker to upload the domain
 * vault folder. ExecuteAsync logs any exception from these steps instead of rethrowing, so a
 * failure in the log upload also skips the vault upload. Logs are recycled first. Only files with
 * the ".closed" extension are then zipped into an in-memory stream and, after the post, deleted.
 * The post carries the interviewer, domain and sync session ids taken from the current user.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Compression;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("UploadUnexpectedErrors")]
    internal sealed class UploadUnexpectedErrorsCmdlet : CmdletBaseAsync
    {
        /// <summary>
        /// The file name sent with every zip upload.
        /// </summary>
        private const string ZippedFileName = "logs.zip";

        private readonly IUnexpectedErrorsLogClient _unexpectedErrorsLogClient;
        private readonly Serilog.ILogger _log;
        private readonly IFileAccess _fileAccess;
        private readonly IPathProvider _pathProvider;
        private readonly ILogRecycler _logRecycler;
        private readonly IZipFileFactory _zipFileFactory;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ISyncPlugin _syncPlugin;
        private readonly IProgressBar _progressBar;
        private readonly ICurrentUser _currentUser;

        public UploadUnexpectedErrorsCmdlet(Serilog.ILogger log, IFileAccess fileAccess, IPathProvider pathProvider,
            ILogRecycler logRecycler, IZipFileFactory zipFileFactory, ICmdletInvoker cmdletInvoker,
            ISyncPluginProvider syncPluginProvider, IUnexpectedErrorsLogClient unexpectedErrorsLogClient,
            IProgressBar progressBar, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(unexpectedErrorsLogClient, nameof(unexpectedErrorsLogClient));
            Ensure.ArgumentNotNull(fileAccess, nameof(fileAccess));
            Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
            Ensure.ArgumentNotNull(logRecycler, nameof(logRecycler));
            Ensure.ArgumentNotNull(zipFileFactory, nameof(zipFileFactory));
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
            Ensure.ArgumentNotNull(syncPluginProvider, nameof(syncPluginProvider));
            Ensure.ArgumentNotNull(progressBar, nameof(progressBar));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _log = log.ForContext(GetType());
            _unexpectedErrorsLogClient = unexpectedErrorsLogClient;
            _fileAccess = fileAccess;
            _pathProvider = pathProvider;
            _logRecycler = logRecycler;
            _zipFileFactory = zipFileFactory;
            _cmdletInvoker = cmdletInvoker;
            _syncPlugin = syncPluginProvider.CurrentSyncPlugin;
            _progressBar = progressBar;
            _currentUser = currentUser;
        }

        protected override async Task ExecuteAsync()
        {
            // The cmdlet never fails from here, so callers see no exception and only the error log
            // shows a problem.
            try
            {
                await UploadUnexpectedErrorsLogFiles().ConfigureAwait(false);
                await _cmdletInvoker.UploadDomainVaultFolderAsync(CancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _log.Error(exception, "An error occurred while uploading the unexpected errors");
            }
        }

        private async Task UploadUnexpectedErrorsLogFiles()
        {
            var domainId = _currentUser.DomainId;
            var interviewerId = _currentUser.InterviewerId;
            var domainUnexpectedErrorsLogPath = _pathProvider.PathForDomainUnexpectedErrorsLog(domainId);

            // A missing or empty domain folder ends the method before any UI message, recycling or
            // zip.
            if (!_fileAccess.FolderExists(domainUnexpectedErrorsLogPath)
                || !_fileAccess.GetFiles(domainUnexpectedErrorsLogPath).Any())
            {
                // there are no unexpected error logs to upload
                return;
            }

            _log.Debug("Uploading unexpected errors log files");
            _syncPlugin.NotifyUiUploadMessage("vault log files", "", false);

            // Make sure recent and older unexpected errors are properly recycled (renamed)
            _logRecycler.RecycleUnexpectedErrors();

            // The stream is disposed once the post returns or throws.
            using (var stream = CreateZipFile(domainUnexpectedErrorsLogPath))
            {
                // Progress is reported as 0 before the post and as stream.Position after it
                // returns.
                _progressBar.OnUploadFileProgress(0);

                await _unexpectedErrorsLogClient.PostAsync(ZippedFileName, interviewerId, domainId, 
                    null, _currentUser.SyncSessionId, new FileParameter(stream), CancellationToken).ConfigureAwait(false);

                _progressBar.OnUploadFileProgress(stream.Position);
            }

            // Runs only after a successful post, so if the post throws, the files stay in place
            // for the next run.
            DeleteUnexpectedErrorsLogs(domainUnexpectedErrorsLogPath);
        }
        
        private MemoryStream CreateZipFile(string domainUnexpectedErrorsLogPath)
        {
            var ms = new MemoryStream();
            // The zip wrapper is disposed right after it saves into the memory stream, which
            // itself stays open for the caller.
            using (var zip = _zipFileFactory.CreateZipFileWrapper())
            {
                var files = _fileAccess.GetLogFilesLocation(domainUnexpectedErrorsLogPath).ToList();

                foreach (var file in files)
                {
                    if (Path.GetExtension(file) != ".closed")
                        continue;

                    zip.AddFile(file, string.Empty);
                }
                
                zip.Save(ms);
            }

            ms.Flush();
            // Rewinds the stream so the upload reads the zip from its first byte.
            ms.Position = 0;

            return ms;
        }
        
        private void DeleteUnexpectedErrorsLogs(string domainUnexpectedErrorsLogPath)
        {
            // The file list is read again, and files without the ".closed" extension are left in
            // place.
            var files = _fileAccess.GetLogFilesLocation(domainUnexpectedErrorsLogPath).ToList();

            foreach (var file in files)
            {
                if (Path.GetExtension(file) != ".closed")
                    continue;

                _fileAccess.DeleteFile(file);
            }

            // The upload may have been prematurely terminated, and some of the logs may remain in the folder.
            // We only delete the domain folder if there are no logs at all, to prevent junk folders.
            if (_fileAccess.FolderExists(domainUnexpectedErrorsLogPath)
                && !_fileAccess.GetFiles(domainUnexpectedErrorsLogPath).Any())
            {
                _fileAccess.DeleteFolder(domainUnexpectedErrorsLogPath, true);
            }

            // The shared root folder is removed only when it holds no domain folders and no files.
            var unexpectedErrorsPath = _pathProvider.UnexpectedErrorsLogPath;

            if (_fileAccess.FolderExists(unexpectedErrorsPath)
                && !_fileAccess.GetFolders(unexpectedErrorsPath).Any() && // No domains left in the path
                !_fileAccess.GetFiles(unexpectedErrorsPath).Any()) // Not log files left in the root
            {
                _fileAccess.DeleteFolder(unexpectedErrorsPath, true); // Delete the root
            }
        }
    }
}
