/*
 * Downloads the response codes of one survey and stores them in the response codes repository. The
 * download happens once, and only the repository write is wrapped in the linear retry helper. A
 * failing write is therefore repeated with the codes already in memory, without asking the server
 * again.
 */
using System.Threading.Tasks;
using Serilog;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    /// <summary>
    /// Downloads the response codes for a specified survey
    /// and persists them in the master repository.
    /// </summary>
    [CmdletDefinition("DownloadSurveyResponseCodes")]
    internal sealed class DownloadSurveyResponseCodesCmdlet : CmdletBaseAsync<SurveyIdParameters>
    {
        #region Private Members

        private readonly ILogger _log;

        private readonly ISurveyResponseCodesRepository _surveyResponseCodesRepository;
        private readonly ICapiRepositoryRetry _retry;

        private readonly ISurveyResponseCodesClient _surveyResponseCodesClient;

        #endregion

        #region Ctor

        public DownloadSurveyResponseCodesCmdlet(ILogger logger, ISurveyResponseCodesRepository surveyResponseCodesRepository, ICapiRepositoryRetry retry, ISurveyResponseCodesClient surveyResponseCodesClient)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(surveyResponseCodesRepository, nameof(surveyResponseCodesRepository));
            Ensure.ArgumentNotNull(retry, nameof(retry));
            Ensure.ArgumentNotNull(surveyResponseCodesClient, nameof(surveyResponseCodesClient));

            this._log = logger.ForContext(this.GetType());
            this._surveyResponseCodesRepository = surveyResponseCodesRepository;
            this._retry = retry;
            this._surveyResponseCodesClient = surveyResponseCodesClient;
        }

        #endregion

        #region Methods

        protected override async Task ExecuteAsync(SurveyIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));
            var surveyId = parameters.SurveyId;

            // Attaching SurveyId as a property lets these log entries be filtered per survey.
            this._log.WithCustomProperty("SurveyId", parameters.SurveyId).Information("Downloading survey response codes");

            // The network call is outside the retry, so a failed download ends the cmdlet before
            // anything is stored.
            var surveyResponseCodes = await _surveyResponseCodesClient.GetAsync(surveyId, CancellationToken).ConfigureAwait(false);

            // The lambda captures surveyId and the downloaded codes, so every retry attempt writes
            // the same data. How often and how long it retries is decided by the retry helper.
            _retry.RetryLinear(() => _surveyResponseCodesRepository.SetResponseCodesForSurvey(surveyId, surveyResponseCodes));
        }

        #endregion
    }
}
