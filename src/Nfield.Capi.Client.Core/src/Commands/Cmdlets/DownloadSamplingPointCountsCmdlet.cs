/*
 * Refreshes one sampling point of a survey from the server's full sampling-point list. It follows
 * the same steps as DownloadSPCountsCmdlet with one difference. When the list is non-empty but
 * lacks the requested id, the local point is deleted and the call still returns true. An empty
 * list returns false and leaves the repository untouched. A point that is found is stamped with
 * the current interviewer and the survey id, then updated locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Json;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using CmdletParameters;

    [CmdletDefinition("DownloadSamplingPointCounts")]
    [Obsolete("Used only in web UI. New UI has been replaced it with DownloadSPCountsCmdlet")]
    internal class DownloadSamplingPointCountsCmdlet : CmdletWithResultBaseAsync<bool, DownloadSamplingPointCountsParameters>
    {
        private readonly ILogger _log;
        private readonly ISamplingPointsRepository _samplingPointsRepository;
        private readonly ISamplingPointsClient _samplingPointsClient;
        private readonly IJsonConverter _jsonConverter;
        private readonly ICurrentUser _currentUser;

        public DownloadSamplingPointCountsCmdlet(
            ILogger log,
            ISamplingPointsRepository samplingPointsRepository,
            ISamplingPointsClient samplingPointsClient,
            IJsonConverter jsonConverter,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(samplingPointsRepository, nameof(samplingPointsRepository));
            Ensure.ArgumentNotNull(samplingPointsClient, nameof(samplingPointsClient));
            Ensure.ArgumentNotNull(jsonConverter, nameof(jsonConverter));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _log = log.ForContext(GetType());
            _samplingPointsRepository = samplingPointsRepository;
            _samplingPointsClient = samplingPointsClient;
            _jsonConverter = jsonConverter;
            _currentUser = currentUser;
        }

        protected override async Task<bool> ExecuteAsync(DownloadSamplingPointCountsParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            // The survey id is attached as a structured log property on the start message.
            _log.WithCustomProperty("SurveyId", parameters.SurveyId).Information("Started downloading sampling point counts");

            IEnumerable<SamplingPoint> samplingPoints = await this.GetSamplingPoints(parameters).ConfigureAwait(false);

            // An empty server list ends the call with false before any lookup, so it never leads
            // to deleting the local point.
            if (!samplingPoints.Any())
            {
                return false;
            }

            // If ids repeat in the server list, the first match is used.
            SamplingPoint samplingPoint = samplingPoints.FirstOrDefault(sp => sp.SamplingPointId == parameters.SamplingPointId);
            if (samplingPoint == null)
            {
                // The id is missing from a non-empty server list, so the local record for that
                // sampling point and survey is removed, and the call counts as a success.
                _samplingPointsRepository.DeleteSamplingPoint(parameters.SamplingPointId, parameters.SurveyId);
            }
            else
            {
                // The stored record is given the current interviewer and the requested survey id
                // before it is written.
                samplingPoint.InterviewerId = _currentUser.InterviewerId;
                samplingPoint.SurveyId = parameters.SurveyId;
                _samplingPointsRepository.UpdateSamplingPoint(samplingPoint);
            }

            return true;
        }

        /// <summary>
        /// Only the SurveyId of the parameters is used. The whole body is read into a string and
        /// deserialised as JSON, with the response and reader disposed afterwards.
        /// </summary>
        private async Task<IEnumerable<SamplingPoint>> GetSamplingPoints(DownloadSamplingPointCountsParameters parameters)
        {
            using (FileResponse samplingPointsFileResponse = await _samplingPointsClient.GetAsync(parameters.SurveyId, CancellationToken).ConfigureAwait(false))
            using (var reader = new System.IO.StreamReader(samplingPointsFileResponse.Stream))
            {
                var samplingPointsCsv = await reader.ReadToEndAsync().ConfigureAwait(false);

                return _jsonConverter.DeserializeObject<IEnumerable<SamplingPoint>>(samplingPointsCsv);
            }
        }
    }
}
