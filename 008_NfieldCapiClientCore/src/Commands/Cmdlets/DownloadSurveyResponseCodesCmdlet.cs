/*
 * Fetches the response codes for one survey from the server and stores them in the local response
 * codes repository. The whole body is read into a string and deserialized to an array before
 * anything is written. Only the repository write is wrapped in the linear retry, so a retry
 * replays the store with the same in-memory array and never downloads again. Failures to open,
 * read or deserialize propagate to the caller without any retry.
 */
using TordeRia;
using TordeRia.Json;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using System.IO;
using Serilog;
using Nfield.Capi.Client.Core.Communication;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    /// <summary>
    /// Download Response Codes for a given Survey 
    /// </summary>
    [CmdletDefinition("DownloadSurveyResponseCodes")]
    internal sealed class DownloadSurveyResponseCodesCmdlet : CmdletBase<SurveyIdParameters>
    {
        private readonly ILogger _log;
        private readonly IClientSession _clientSession;
        private readonly IJsonConverter _jsonConverter;
        private readonly ISurveyResponseCodesRepository _surveyResponseCodesRepository;
        private readonly ICapiRepositoryRetry _retry;

        public DownloadSurveyResponseCodesCmdlet(ILogger logger, IClientSessionProvider clientSessionProvider, IJsonConverter jsonConverter,
            ISurveyResponseCodesRepository surveyResponseCodesRepository, ICapiRepositoryRetry retry)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            Ensure.ArgumentNotNull(surveyResponseCodesRepository, "surveyResponseCodesRepository");
            Ensure.ArgumentNotNull(retry, "retry");

            _log = logger.ForContext(GetType());
            _clientSession = clientSessionProvider.CurrentSession;
            _jsonConverter = jsonConverter;
            _surveyResponseCodesRepository = surveyResponseCodesRepository;
            _retry = retry;
        }

        protected override void Execute(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            var surveyId = parameters.SurveyId;

            _log.WithCustomProperty("SurveyId", parameters.SurveyId).Verbose("Downloading survey response codes");

            // The StreamReader owns the session stream, so leaving this block closes it, which
            // happens only after the retried write has finished.
            using (var streamReader = new StreamReader(_clientSession.OpenRead("SurveyResponseCodes/" + surveyId, false)))
            {
                var content = streamReader.ReadToEnd();
                var result = _jsonConverter.DeserializeObject<SurveyResponseCode[]>(content, true);

                // The lambda captures surveyId and result, so every attempt passes the same survey
                // id and the same deserialized array.
                _retry.RetryLinear(() =>
                   _surveyResponseCodesRepository.SetResponseCodesForSurvey(surveyId, result));
            }
        }
    }
}
