/*
 * Zips the current domain's closed unexpected-error log files in memory, uploads the archive as
 * "logs.zip", deletes the zipped logs and any folders left empty, and then asks the cmdlet invoker
 * to upload the domain vault folder. Only files whose extension is exactly ".closed" are zipped
 * and later deleted, so logs still being written stay in place. Both steps share one try in
 * Execute, so any error is logged and swallowed, and an error in the log upload also skips the
 * vault upload.
 */
using System;
using System.IO;
using System.Linq;
using TordeRia;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.ClientData;
using System.Diagnostics.CodeAnalysis;
using TordeRia.Logging;
using System.Globalization;
using Nfield.Capi.Client.Core.Logging;
using TordeRia.Compression;
using Nfield.Capi.Client.Core.Plugins;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition(CmdletNames.UploadUnexpectedErrors)]
    internal sealed class UploadUnexpectedErrorsCmdlet : CmdletBase
    {
        private readonly IClientSession _clientSession;
        private readonly ILogger _log;
        private readonly IFileAccess _fileAccess;
        private readonly IPathProvider _pathProvider;
        private readonly ILogRecycler _logRecycler;
        private readonly IZipFileFactory _zipFileFactory;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ISyncPlugin _syncPlugin;

        /// <summary>
        /// Used as the upload name and as the fileName value in the query string.
        /// </summary>
        private const string ZippedFileName = "logs.zip";

        public UploadUnexpectedErrorsCmdlet(
            ILogger log,
            IClientSessionProvider clientSessionProvider,
            IFileAccess fileAccess,
            IPathProvider pathProvider,
            ILogRecycler logRecycler,
            IZipFileFactory zipFileFactory,
            ICmdletInvoker cmdletInvoker,
            ISyncPluginProvider syncPluginProvider)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(logRecycler, "logRecycler");
            Ensure.ArgumentNotNull(zipFileFactory, "zipFileFactory");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(syncPluginProvider, "syncPluginProvider");

            _log = log.ForContext(GetType());
            _clientSession = clientSessionProvider.CurrentSession;
            _fileAccess = fileAccess;
            _pathProvider = pathProvider;
            _logRecycler = logRecycler;
            _zipFileFactory = zipFileFactory;
            _cmdletInvoker = cmdletInvoker;
            _syncPlugin = syncPluginProvider.CurrentSyncPlugin;
        }

        protected override void Execute()
        {
            try
            {
                UploadUnexpectedErrorsLogFiles();
                // Also runs when the log step returns early because there are no logs.
                _cmdletInvoker.UploadDomainVaultFolder();
            }
            catch (Exception ex)
            {
                _log.Error(ex, "An error occurred while uploading the unexpected errors");
            }
        }

        private void UploadUnexpectedErrorsLogFiles()
        {
            var domainId = CurrentUser.Current.DomainId;
            var interviewerId = CurrentUser.Current.InterviewerId;
            var domainUnexpectedErrorsLogPath = _pathProvider.PathForDomainUnexpectedErrorsLog(domainId);

            // A missing or empty log folder returns before the UI message, the recycle and the
            // upload.
            if (!_fileAccess.FolderExists(domainUnexpectedErrorsLogPath) || !_fileAccess.GetFiles(domainUnexpectedErrorsLogPath).Any())
            {
                return;
            }
            
            _log.Debug("Uploading unexpected errors log files");

            _syncPlugin.NotifyUiUploadMessage("vault log files", string.Empty, false);

            // We recycle the unexpected errors to make sure we have all logs flushed
            // so that when zipping them up know we have also the latest logs included.
            _logRecycler.RecycleUnexpectedErrors();

            // The archive stream is disposed once the upload returns or throws.
            using (var data = CreateZipFile(domainUnexpectedErrorsLogPath))
            {
                UploadFile(domainId, interviewerId, data);
            }

            // Logs are deleted only after the upload returned without throwing, so a failed upload
            // keeps them for the next run.
            DeleteUnexpectedErrorsLogs(domainUnexpectedErrorsLogPath);            
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Caller is responsible for disposing returned MemoryStream.")]
        private MemoryStream CreateZipFile(string domainUnexpectedErrorsLogPath)
        {
            // The whole archive is built in memory before any byte is sent.
            var memoryStream = new MemoryStream();
            using (var zipFile = _zipFileFactory.CreateZipFileWrapper())
            {
                var logFiles = _fileAccess.GetLogFilesLocation(domainUnexpectedErrorsLogPath).ToList();
                foreach (var logFile in logFiles)
                {
                    var extension = Path.GetExtension(logFile);
                    // The comparison is exact and case-sensitive: "a.closed" is zipped, while
                    // "a.log" or "a.CLOSED" is skipped.
                    if (extension != ".closed")
                    {
                        continue;
                    }

                    zipFile.AddFile(logFile, string.Empty);
                }

                // The archive is written to the stream before the zip wrapper is disposed by the
                // using.
                zipFile.Save(memoryStream);
            }          

            memoryStream.Flush();
            // After writing, the stream position sits at its end; resetting it to 0 lets the
            // upload read the archive from the start instead of sending nothing.
            memoryStream.Position = 0;

            return memoryStream;
        }

        private void UploadFile(string domainId, string interviewerId, MemoryStream data)
        {
            var resource = string.Format(CultureInfo.InvariantCulture, "UnexpectedErrorsLog/?domainId={0}&clientInterviewerId={1}&fileName={2}&syncSessionId={3}", 
                domainId, interviewerId, ZippedFileName, CurrentUser.Current.SyncSessionId);

            _clientSession.UploadStream(resource, ZippedFileName, data);
        }

        private void DeleteUnexpectedErrorsLogs(string domainUnexpectedErrorsLogPath)
        {
            // Delete the log files in the domain folder
            var logFiles = _fileAccess.GetLogFilesLocation(domainUnexpectedErrorsLogPath).ToList();
            foreach (var logFile in logFiles)
            {
                var extension = Path.GetExtension(logFile);
                // The same ".closed" filter as in CreateZipFile, so the files deleted here are the
                // kinds that were zipped.
                if (extension != ".closed")
                {
                    continue;
                }

                _fileAccess.DeleteFile(logFile);
            }

            // Delete the domain folder if there are no more log files
            if (_fileAccess.FolderExists(domainUnexpectedErrorsLogPath) && 
                !_fileAccess.GetFiles(domainUnexpectedErrorsLogPath).Any())
            {
                // The non-recursive delete runs only on a folder already listed as holding no
                // files.
                _fileAccess.DeleteFolder(domainUnexpectedErrorsLogPath, false);
            }

            // Delete the unexpectedErrors folder if it has no files in it and no folder
            var unexpectedErrorsLogPath = _pathProvider.UnexpectedErrorsLogPath;
            // The shared log root is removed only when it holds neither domain folders nor files.
            if (_fileAccess.FolderExists(unexpectedErrorsLogPath) &&
                !_fileAccess.GetFolders(unexpectedErrorsLogPath).Any() &&
                !_fileAccess.GetFiles(unexpectedErrorsLogPath).Any()) 
            {
                _fileAccess.DeleteFolder(unexpectedErrorsLogPath, false);
            }
        }
    }
}
