/*
 * Uploads the closed log files in the current domain's log folder and deletes each one after it is
 * sent. Files are handled one at a time in listing order, and only those whose extension is
 * exactly ".closed" are posted. There is no error handling here, so a failed post or delete ends
 * the loop, keeps that file and leaves the rest unprocessed, with the exception passing to the
 * caller.
 */
using System.IO;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;
using FileAccessExtensions = Nfield.Capi.Client.Core.Utilities.FileAccessExtensions;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("UploadLogs")]
    internal sealed class UploadLogsCmdlet : CmdletBaseAsync
    {
        private readonly ILogger _log;

        private readonly IFileAccess _fileAccess;

        private readonly IPathProvider _pathProvider;

        private readonly ICapiClientLogClient _capiClientLogClient;

        private readonly IProgressBar _progressBar;

        private readonly ICurrentUser _currentUser;

        public UploadLogsCmdlet(ILogger log, IFileAccess fileAccess, IPathProvider pathProvider, ICapiClientLogClient capiClientLogClient, IProgressBar progressBar,
                                ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(fileAccess, nameof(fileAccess));
            Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
            Ensure.ArgumentNotNull(capiClientLogClient, nameof(capiClientLogClient));
            Ensure.ArgumentNotNull(progressBar, nameof(progressBar));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            this._log = log.ForContext(this.GetType());
            this._fileAccess = fileAccess;
            this._pathProvider = pathProvider;
            this._capiClientLogClient = capiClientLogClient;
            this._progressBar = progressBar;
            this._currentUser = currentUser;
        }

        protected override async Task ExecuteAsync()
        {
            var domainId = this._currentUser.DomainId;
            var interviewerId = this._currentUser.InterviewerId;
            this._log.Debug("Uploading capi client logs");
            // The log folder comes from the path provider, for the same domain id read above.
            var clientLogs = this._fileAccess.GetLogFilesLocation(this._pathProvider.PathForDomainLogs(this._currentUser.DomainId));
            foreach (var file in clientLogs)
            {
                var fileName = Path.GetFileName(file).NullAsEmpty();
                // The extension test uses ==, so it is case-sensitive and ".CLOSED" is not
                // uploaded. A file with an empty name is skipped.
                if (!fileName.IsNullOrEmpty() && Path.GetExtension(file) == ".closed")
                {
                    using (var readStream = this._fileAccess.OpenRead(file))
                    {
                        // The length is captured before posting and reported as the final progress
                        // after the post; 0 is reported before it.
                        var progressPossition = readStream.Length;
                        this._progressBar.OnUploadFileProgress(0);

                        // The FileParameter here also carries the file name, which the other
                        // upload cmdlets do not pass.
                        await this._capiClientLogClient.PostAsync(
                                                    fileName,
                                                    interviewerId,
                                                    domainId,
                                                    new FileParameter(readStream, fileName),
                                                    this.CancellationToken)
                                    .ConfigureAwait(false);

                        this._progressBar.OnUploadFileProgress(progressPossition);
                    }

                    // Deleted only after the post completes and the using block has closed the
                    // stream.
                    this._fileAccess.DeleteFile(file);
                }
            }
        }
    }
}
