/*
 * Works out how many bytes of sampling-point images still have to be downloaded for one survey.
 * Surveys without the sampling-points feature give 0 at once. Otherwise the survey's
 * sampling-point list is fetched from the server and deserialised as JSON. Only points that have
 * both an image name and an MD5 are kept. The result is the sum of ImageSize over the points whose
 * image is missing from the local listing, or whose local file no longer matches the expected
 * hash.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.Json;
using TordeRia.Nfield;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Utilities;
using Path = System.IO.Path;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using CmdletParameters;

    [CmdletDefinition("DetermineSamplingPointImageDownloadSize")]
    internal class DetermineSamplingPointImageDownloadSizeCmdlet : CmdletWithResultBaseAsync<long, SurveyInfoParameters>
    {
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IPathProvider _pathProvider;
        private readonly IFileHasher _fileHasher;
        private readonly ISamplingPointsClient _samplingPointsClient;
        private readonly IJsonConverter _jsonConverter;

        public DetermineSamplingPointImageDownloadSizeCmdlet(
            ICmdletInvoker cmdletInvoker,
            IPathProvider pathProvider,
            IFileHasher fileHasher,
            ISamplingPointsClient samplingPointsClient,
            IJsonConverter jsonConverter)
            {
                // Null dependencies are rejected at construction, so a missing registration fails
                // here rather than partway through ExecuteAsync.
                Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
                Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
                Ensure.ArgumentNotNull(fileHasher, nameof(fileHasher));
                Ensure.ArgumentNotNull(samplingPointsClient, nameof(samplingPointsClient));
                Ensure.ArgumentNotNull(jsonConverter, nameof(jsonConverter));

                _cmdletInvoker = cmdletInvoker;
                _pathProvider = pathProvider;
                _fileHasher = fileHasher;
                _samplingPointsClient = samplingPointsClient;
                _jsonConverter = jsonConverter;
            }

        protected override async Task<long> ExecuteAsync(SurveyInfoParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            SurveyInfo surveyInfo = parameters.SurveyInfo;

            // No sampling-points feature means no images to fetch, so the server is never
            // contacted and the size is 0.
            if (!surveyInfo.HasFeatures(SurveyFeatures.SamplingPoints))
            {
                return 0;
            }

            var surveyId = surveyInfo.SurveyId;

            // A point without a name has no file to look for, and a point without an MD5 cannot be
            // compared, so both kinds are dropped before the size is summed.
            List<SamplingPoint> samplingPoints = (await GetSamplingPoints(surveyId).ConfigureAwait(false))
                .Where(sp => sp.ImageName != null && sp.ImageMD5 != null)
                .ToList();

            // The local listing is materialised once because IsImageNewOrUpdated runs Contains on
            // it for every sampling point.
            var localSamplingPointImages = _cmdletInvoker.GetLocalMedia(surveyId, _pathProvider.SamplingPointImagesPath).ToList();
            // Files are checked in a per-survey subfolder: a SamplingPointImagesPath of "Images"
            // and a survey "S1" give "Images/S1", joined with the platform separator.
            var folder = Path.Combine(_pathProvider.SamplingPointImagesPath, surveyId);

            // For example, points sized 100, 250 and 40, where only the 250 one is missing
            // locally, give 250. An empty list sums to 0.
            return samplingPoints.Where(samplingPoint => this.IsImageNewOrUpdated(folder, samplingPoint, localSamplingPointImages))
                .ToList().Sum(sp => sp.ImageSize);
        }

        /// <summary>
        /// The whole response body is read into one string and deserialised as a JSON sequence of
        /// sampling points. The response and the reader are both disposed when the using blocks
        /// end.
        /// </summary>
        private async Task<IEnumerable<SamplingPoint>> GetSamplingPoints(string surveyId)
        {
            using (var samplingPointsFileResponse = await _samplingPointsClient.GetAsync(surveyId, CancellationToken).ConfigureAwait(false))
            using (var reader = new System.IO.StreamReader(samplingPointsFileResponse.Stream))
            {
                var samplingPointsCsv = await reader.ReadToEndAsync().ConfigureAwait(false);

                return _jsonConverter.DeserializeObject<IEnumerable<SamplingPoint>>(samplingPointsCsv);
            }
        }

        /// <summary>
        /// The name lookup is plain string equality against the local names. A name that is absent
        /// counts as new without touching the disk. Only a name that is present leads to a hash
        /// check of the file in folder against the expected MD5.
        /// </summary>
        private bool IsImageNewOrUpdated(string folder, SamplingPoint samplingPoint, IEnumerable<string> localimages)
        {
            if (!localimages.Contains(samplingPoint.ImageName))
            {
                return true;
            }

            return _fileHasher.IsHashChanged(Path.Combine(folder, samplingPoint.ImageName), samplingPoint.ImageMD5);
        }
    }
}
