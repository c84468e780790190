/*
 * Brings a survey's local media files in line with the server's list. Files marked for download go
 * to a temporary location through the parallel handler, and each file's hash is recorded by the
 * file hasher. Local files and temp files whose names are no longer on the server are then
 * deleted. The invoker works out, from the server list and the local files that are still valid,
 * which temp media to copy into place. The temp folder is removed only after such a copy. Nothing
 * runs when the command's token is already cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Threading;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("SyncSurveyMedia")]
    internal sealed class SyncSurveyMediaCmdlet : CmdletBaseAsync<SyncSurveyParameters>
    {
        private readonly ILogger _log;
        private readonly ISurveyWriter _surveyWriter;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IPathProvider _pathProvider;
        private readonly IFileHasher _fileHasher;
        private readonly IParallelHandler _parallelHandler;
        private readonly IDownloadClient _downloadClient;
        private readonly IProgressBar _progressBar;

        public SyncSurveyMediaCmdlet(
            ILogger log,
            ISurveyWriter surveyWriter,
            ICmdletInvoker cmdletInvoker,
            IPathProvider pathProvider,
            IFileHasher fileHasher,
            IParallelHandler parallelHandler,
            IDownloadClient downloadClient,
            IProgressBar progressBar)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(surveyWriter, nameof(surveyWriter));
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
            Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
            Ensure.ArgumentNotNull(fileHasher, nameof(fileHasher));
            Ensure.ArgumentNotNull(parallelHandler, nameof(parallelHandler));
            Ensure.ArgumentNotNull(downloadClient, nameof(downloadClient));
            Ensure.ArgumentNotNull(progressBar, nameof(progressBar));

            _log = log.ForContext(GetType());
            _surveyWriter = surveyWriter;
            _cmdletInvoker = cmdletInvoker;
            _pathProvider = pathProvider;
            _fileHasher = fileHasher;
            _parallelHandler = parallelHandler;
            _downloadClient = downloadClient;
            _progressBar = progressBar;
        }

        protected override async Task ExecuteAsync(SyncSurveyParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            // An early cancel leaves every local and temp file untouched.
            if (CancellationToken.IsCancellationRequested)
            {
                return;
            }

            var surveyMediaFiles = parameters.SurveyMediaFiles;
            var surveyId = surveyMediaFiles.SurveyId;

            var mediaDownloadFiles = surveyMediaFiles.MediaDownloadFiles;

            // The three sequences are turned into lists once, so the steps below do not enumerate
            // the sources again.
            var mediaOnServer = mediaDownloadFiles.MediaOnServer.ToList();
            var localMedia = mediaDownloadFiles.LocalSurveyMedia.ToList();
            var mediaToDownload = mediaDownloadFiles.MediaToDownload.ToList();

            if (mediaToDownload.Any())
            {
                await DownloadSurveyMediaFromBlobAsync(mediaToDownload, surveyId).ConfigureAwait(false);
            }

            // Compares file names with Except's default string comparer, so duplicates collapse
            // and names that differ only in case count as different. Example: local {a.png, b.png}
            // and server {b.png, c.png} give {a.png} to delete.
            var mediaToDelete = localMedia.Except(mediaOnServer.Select(m => m.FileName)).ToList();
            _surveyWriter.DeleteMediaFiles(surveyId, mediaToDelete, _pathProvider.SurveyImagesPath);

            // This is lazy, but Except keeps the first mediaToDelete list object, so reassigning
            // the variable below does not change the result; with the example above it yields
            // {b.png}.
            var unchangedMedia = localMedia.Except(mediaToDelete);

            // The same name filter is applied to files already in the temp download location, so
            // temp files for media no longer on the server are removed.
            mediaToDelete = mediaDownloadFiles.LocalMediaOnTempLocation.Except(mediaOnServer.Select(m => m.FileName)).ToList();
            _surveyWriter.DeleteMediaFiles(surveyId, mediaToDelete, _pathProvider.DownloadMediaFilesTempPath);


            // The invoker receives the server list, the images path and the unchanged local names;
            // unchangedMedia is first enumerated here.
            var tempMediaToMove = _cmdletInvoker.GetMediaToDownload(mediaOnServer,
                    _pathProvider.SurveyImagesPath,
                    unchangedMedia,
                    surveyId)
                .ToList();

            if (tempMediaToMove.Any())
            {
                _surveyWriter.CopyMedia(surveyId, tempMediaToMove);
                // The temp folder is deleted only after a copy; when nothing is moved, it stays.
                _surveyWriter.DeleteSurveyTempFolder(surveyId);
            }
        }

        /// <summary>
        /// On failure the error is logged with the survey id, then the inner exception is rethrown
        /// with its stack trace, or the original exception if there is no inner one.
        /// </summary>
        private async Task DownloadSurveyMediaFromBlobAsync(IEnumerable<FileWithHash> mediaToDownload, string surveyId)
        {
            try
            {
                await _parallelHandler.ExecuteAsync(mediaToDownload.ToList(),
                    async fileWithHash =>
                    {
                        await ProcessDelegateAsync(surveyId, fileWithHash, CancellationToken)
                            .ConfigureAwait(false);
                    },
                    CancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _log.WithCustomProperty("surveyId", surveyId).Error(e, "Downloading media for survey failed");
                if (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }

                throw;
            }
        }

        internal async Task ProcessDelegateAsync(string surveyId, FileWithHash fileWithHash, System.Threading.CancellationToken cancellationToken)
        {
            // This checks the command's own token, while the download below uses the token passed
            // in, so either one can stop the work.
            if (CancellationToken.IsCancellationRequested)
            {
                // Return to stop execution of following code.
                return;
            }

            // Downloads go to a per-survey temp path, not to SurveyImagesPath.
            var filePath = _pathProvider.DownloadMediaTempPath(surveyId, fileWithHash.FileName);

            _log.WithCustomProperty("surveyId", surveyId)
                .WithCustomProperty("SharedAccessUrl",
                    fileWithHash.SharedAccessUrl)
                .WithCustomProperty("filePath", filePath)
                .Debug("Downloading data from url to file");

            // Each report of transferred bytes is forwarded to the progress bar.
            await _downloadClient.DownloadDataToFileAsync(fileWithHash.SharedAccessUrl,
                    filePath,
                    bytesTransfered => _progressBar.OnDownloadDataProgress(bytesTransfered),
                    true,
                    cancellationToken)
                .ConfigureAwait(false);

            // The hash is written only after the download completes; a download that throws never
            // reaches this call.
            _fileHasher.WriteHash(filePath, fileWithHash.Hash);
        }
    }
}
