/*
 * Refreshes one sampling point of a survey from the server. It downloads the survey's full
 * sampling-point list as JSON and picks the entry whose id matches. That entry is stamped with the
 * current interviewer and the survey id, then written to the local repository. The result is true
 * when the point was updated. It is false when the list came back null or the point was not in it,
 * and in that case the repository is left unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Json;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("DownloadSPCounts")]
    internal class DownloadSPCountsCmdlet : CmdletWithResultBaseAsync<bool, DownloadSamplingPointCountsParameters>
    {
        private readonly ILogger _log;
        private readonly ISamplingPointsRepository _samplingPointsRepository;
        private readonly ISamplingPointsClient _samplingPointsClient;
        private readonly IJsonConverter _jsonConverter;
        private readonly ICurrentUser _currentUser;

        public DownloadSPCountsCmdlet(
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

            // The survey id is attached as a structured log property so entries can be filtered
            // per survey.
            _log.WithCustomProperty("SurveyId", parameters.SurveyId).Information("Started downloading sampling point counts");

            IEnumerable<SamplingPoint> samplingPoints = await this.GetSamplingPoints(parameters.SurveyId).ConfigureAwait(false);

            // The null-conditional makes a null deserialisation result behave like a missing
            // point. If ids repeat, FirstOrDefault takes the first match.
            SamplingPoint samplingPoint = samplingPoints?.FirstOrDefault(sp => sp.SamplingPointId == parameters.SamplingPointId);
            if (samplingPoint == null)
            {
                return false;
            }

            // Server entries do not carry these values here, so the interviewer comes from the
            // current user and the survey id from the parameters before the update.
            samplingPoint.InterviewerId = _currentUser.InterviewerId;
            samplingPoint.SurveyId = parameters.SurveyId;
            _samplingPointsRepository.UpdateSamplingPoint(samplingPoint);

            return true;
        }

        /// <summary>
        /// Reads the whole response into one string and deserialises it as a JSON sequence. The
        /// response and the reader are disposed afterwards.
        /// </summary>
        private async Task<IEnumerable<SamplingPoint>> GetSamplingPoints(string surveyId)
        {
            using (FileResponse samplingPointsFileResponse = await _samplingPointsClient.GetAsync(surveyId, CancellationToken).ConfigureAwait(false))
            using (var reader = new System.IO.StreamReader(samplingPointsFileResponse.Stream))
            {
                var samplingPointsCsv = await reader.ReadToEndAsync().ConfigureAwait(false);

                return _jsonConverter.DeserializeObject<IEnumerable<SamplingPoint>>(samplingPointsCsv);
            }
        }
    }
}
