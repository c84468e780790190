/*
 * Brings a survey's local sampling point image files in line with the sampling points passed in.
 * Only points that have both an image name and an MD5 are considered. Images that are missing
 * locally or whose hash differs are requested from the server, in chunks of ten. Each chunk is
 * saved as a separate zip. Local images no longer referenced by any considered point are then
 * deleted. The saved zips are unzipped only after that deletion, and only when something was
 * downloaded.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using ClientData;
    using CmdletParameters;
    using Communication;
    using FormsInterfaces;
    using TordeRia;
    using TordeRia.Nfield.Capi.Interviewing.Service.Client;
    using TordeRia.Logging;
    using Serilog;
    using Utilities;

    [CmdletDefinition("SyncSamplingPointImages")]
    internal sealed class SyncSamplingPointImagesCmdlet : CmdletBaseAsync<SyncSamplingPointImagesParameters>
    {
        /// <summary>
        /// Sets both the number of sampling point ids sent per server request and, through it, how
        /// many zip chunks are saved and later unzipped.
        /// </summary>
        private const int SamplingPointImagesChunkSize = 10;

        private readonly ILogger _log;
        private readonly IPathProvider _pathProvider;
        private readonly IFileHasher _fileHasher;
        private readonly ISamplingPointImageWriter _samplingPointImageWriter;
        private readonly IEnvironmentFuncs _environmentFuncs;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ISamplingPointImagesClient _samplingPointImagesClient;
        private readonly IProgressBar _progressBar;

        public SyncSamplingPointImagesCmdlet(
            ILogger log,
            IPathProvider pathProvider,
            IFileHasher fileHasher,
            ISamplingPointImageWriter samplingPointImageWriter,
            IEnvironmentFuncs environmentFuncs,
            ICmdletInvoker cmdletInvoker,
            ISamplingPointImagesClient samplingPointImagesClien,
            IProgressBar progressBar)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
            Ensure.ArgumentNotNull(fileHasher, nameof(fileHasher));
            Ensure.ArgumentNotNull(samplingPointImageWriter, nameof(samplingPointImageWriter));
            Ensure.ArgumentNotNull(environmentFuncs, nameof(environmentFuncs));
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
            Ensure.ArgumentNotNull(samplingPointImagesClien, nameof(samplingPointImagesClien));
            Ensure.ArgumentNotNull(progressBar, nameof(progressBar));

            _log = log.ForContext(GetType());
            _pathProvider = pathProvider;
            _fileHasher = fileHasher;
            _samplingPointImageWriter = samplingPointImageWriter;
            _environmentFuncs = environmentFuncs;
            _cmdletInvoker = cmdletInvoker;
            _samplingPointImagesClient = samplingPointImagesClien;
            _progressBar = progressBar;
        }

        protected override async Task ExecuteAsync(SyncSamplingPointImagesParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            var surveyId = parameters.SurveyId;
            // Points lacking a name or MD5 are never downloaded. Because this filtered list is
            // also the keep-set for deletion below, any local file named after such a point is
            // deleted.
            var samplingPointImages = parameters.SamplingPoints.Where(sp => sp.ImageName != null && sp.ImageMD5 != null).ToList();
            // Materialised once so the hash checks and the deletion set both use the same snapshot
            // of local file names.
            var localImages = _cmdletInvoker.GetLocalMedia(surveyId, _pathProvider.SamplingPointImagesPath).ToList();
            // Per-survey subfolder. It is used only to locate existing files for the hash
            // comparison.
            string folder = Path.Combine(_pathProvider.SamplingPointImagesPath, surveyId);

            List<SamplingPoint> samplingPointImagesToDownload = samplingPointImages.Where(
                samplingPoint =>
                IsImageNewOrUpdated(folder, samplingPoint, localImages)).ToList();

            int numberOfChunks = 0;
            if (samplingPointImagesToDownload.Any())
            {
                numberOfChunks = await this.DownloadSamplingPointImagesAsync(samplingPointImagesToDownload, surveyId)
                                           .ConfigureAwait(false);
            }

            // Except also collapses duplicate names. It is deferred, so it is evaluated when the
            // writer enumerates it.
            IEnumerable<string> toDelete = localImages.Except(samplingPointImages.Select(m => m.ImageName));
            _samplingPointImageWriter.DeleteSamplingPointImageFiles(surveyId, toDelete);

            // Stays 0 when nothing needed downloading, so no unzip is attempted on a survey with
            // no saved chunks.
            if (numberOfChunks > 0)
            {
                _samplingPointImageWriter.UnzipSamplingPointImages(surveyId, samplingPointImagesToDownload, numberOfChunks);
            }
        }

        private bool IsImageNewOrUpdated(
            string folder,
            SamplingPoint samplingPoint,
            IEnumerable<string> localimages)
        {
            // The OR short-circuits, so the file hash is only computed for images that already
            // exist locally. A missing image counts as new without touching disk.
            return !localimages.Contains(samplingPoint.ImageName) ||
                   _fileHasher.IsHashChanged(
                       Path.Combine(folder, samplingPoint.ImageName),
                       samplingPoint.ImageMD5);
        }

        private async Task<int> DownloadSamplingPointImagesAsync(IList<SamplingPoint> samplingPointImagesToDownload, string surveyId)
        {
            // Chunkify global request.
            var numberOfFiles = samplingPointImagesToDownload.Count;
            // Ceiling division. For example, 25 files give 1 + 24/10 = 3 chunks, and 10 files give
            // 1 + 9/10 = 1 chunk.
            var numberOfChunks = 1 + ((numberOfFiles - 1) / SamplingPointImagesChunkSize);
            int chunk = 0;
            while (chunk < numberOfChunks)
            {
                var imageFileNames = new List<string>();
                // Caps the final chunk at the remainder. With 25 files, chunk 2 takes min(25 − 20,
                // 10) = 5.
                var filesToRetrieve = Math.Min(numberOfFiles - (chunk * SamplingPointImagesChunkSize), SamplingPointImagesChunkSize);

                for (int imageNumber = 0; imageNumber < filesToRetrieve; imageNumber++)
                {
                    var samplingPointToDownload = samplingPointImagesToDownload.ElementAt((chunk * SamplingPointImagesChunkSize) + imageNumber);
                    // The request identifies images by the encoded sampling point id, not by the
                    // image file name.
                    imageFileNames.Add(_environmentFuncs.Encode(samplingPointToDownload.SamplingPointId));
                }

                // Forwards the transferred byte count reported by the client to the progress bar
                // during each chunk's download.
                Action<long> callback = (long transfered) =>
                {
                    _progressBar.OnDownloadDataProgress(transfered);
                };

                var responseBytes = await _samplingPointImagesClient.GetAsync(surveyId, imageFileNames, callback, CancellationToken).ConfigureAwait(false);
                _log.WithCustomProperty("ByteCount", responseBytes.Length).Debug("Downloading sampling point images");
                // The chunk index lets each zip be stored separately. UnzipSamplingPointImages
                // later receives the chunk count to process them all.
                _samplingPointImageWriter.SaveSamplingPointImagesZip(surveyId, responseBytes, chunk);

                chunk++;
            }

            return numberOfChunks;
        }
    }
}
