namespace Nfield.Capi.Client.Core.Utilities
{
    using System;
    using System.Collections.Generic;
    
    using Communication;

    using TordeRia.DependencyInjection;
    using static TordeRia.Ensure;

    using Nfield.Capi.Client.Core.Extensions;
    using Nfield.Capi.Client.Core.Repositories;

    using ClientData;

    /// <summary>
    /// Class used for preparing surveys.
    /// <para>This must be implemented per assembly, since each assembly has a different single instance.</para>
    /// </summary>
    [Binding(typeof(ISurveyPreparer), Behavior = BindingBehavior.SingleInstance)]
    internal class SurveyPreparer : ISurveyPreparer
    {
        /// <summary>
        /// The web client factory
        /// </summary>
        private readonly IWebClientFactory _webClientFactory;

        /// <summary>
        /// The synchronization history repository
        /// </summary>
        private readonly ISyncHistoryRepository _syncHistoryRepository;

        /// <summary>
        /// The prepared surveys
        /// </summary>
        private readonly IDictionary<string, DateTime> _preparedSurveys;

        /// <summary>
        /// Initializes a new instance of the <see cref="SurveyPreparer"/> class.
        /// </summary>
        /// <param name="webClientFactory">The web client factory.</param>
        /// <param name="syncHistoryRepository">The synchronization history repository.</param>
        public SurveyPreparer(IWebClientFactory webClientFactory, ISyncHistoryRepository syncHistoryRepository)
        {
            ArgumentNotNull(webClientFactory, "webClientFactory");
            ArgumentNotNull(syncHistoryRepository, "syncHistoryRepository");
            _webClientFactory = webClientFactory;
            _syncHistoryRepository = syncHistoryRepository;
            _preparedSurveys = new Dictionary<string, DateTime>();
        }

        /// <summary>
        /// Prepares the specified survey.
        /// </summary>
        /// <param name="survey">The survey.</param>
        public void Prepare(Survey survey)
        {
            //Determine the last full sync for which Nfield has a version of the survey
            var fullSync = survey.GetLastFullSync(_syncHistoryRepository);

            //Have we already pre-cached this survey or if we have syncced it since last precaching do this.
            if (!_preparedSurveys.ContainsKey(survey.SurveyId) || (fullSync != null && _preparedSurveys[survey.SurveyId] < fullSync.LastSynchronization))
            {
                // The survey is loaded in the background without waiting, only to warm the server
                // cache. The result and any errors are ignored.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    //Have to call the capi server directly, using the interview url, since we do not know project name or url on capi interface
                    var url = ScreensUrls.BuildLoadSurveyUrl(survey.SurveyId);
                    var interviewWebClient = _webClientFactory.Create(ScreensUrls.InterviewUrl, string.Empty, string.Empty, true);

                    //Perform pre caching
                    interviewWebClient.OpenRead(url, false);
                });
                // The time is recorded before the background load finishes, so a failed load is
                // not retried until a newer full sync happens. The dictionary is not locked, so
                // calls from different threads are not guarded.
                _preparedSurveys[survey.SurveyId] = DateTime.UtcNow;
            }
        }
    }
}
