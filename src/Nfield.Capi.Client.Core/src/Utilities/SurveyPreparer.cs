/*
 * Warms up a survey by asking the internal interview endpoint to load it, once per survey until a
 * newer full synchronization is recorded. _preparedSurveys maps each survey id to the UTC time it
 * was last prepared. Prepare compares that time with the survey's last full sync to decide whether
 * to send the load request again. The request runs as a task that is not awaited, and the
 * timestamp is recorded at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Utilities
{
  [BindingAttribute(typeof(ISurveyPreparer), Behavior = BindingBehavior.WeakSingleton)]
  internal class SurveyPreparer : ISurveyPreparer
  {
    private readonly IWebClientFactory _webClientFactory;
    /// <summary>
    /// Entries are only added or overwritten, never removed, so the map holds one entry for each
    /// survey id this instance has prepared.
    /// </summary>
    private readonly IDictionary<string, DateTime> _preparedSurveys;
    private readonly ISyncHistoryRepository _syncHistoryRepository;
    private readonly IHttpClientSession _httpClientSession;

    public SurveyPreparer(IWebClientFactory webClientFactory, ISyncHistoryRepository syncHistoryRepository, IHttpClientSession httpClientSession)
    {
      Ensure.ArgumentNotNull(webClientFactory, "webClientFactory");
      Ensure.ArgumentNotNull(syncHistoryRepository, "syncHistoryRepository");
      Ensure.ArgumentNotNull(httpClientSession, "httpClientSession");

      _webClientFactory = webClientFactory;
      _syncHistoryRepository = syncHistoryRepository;
      _httpClientSession = httpClientSession;
      _preparedSurveys = new Dictionary<string, DateTime>();
    }

    public void Prepare(Survey survey)
    {
      var lastFullSync = survey.GetLastFullSync(_syncHistoryRepository, CurrentUser.Current);

      // Example: prepared at time T with a full sync recorded at T plus 5 minutes gives T < T+5,
      // so the survey is loaded again; with no sync history (lastFullSync null), a survey already
      // in the map is skipped.
      if (!_preparedSurveys.ContainsKey(survey.SurveyId) || (lastFullSync != null && _preparedSurveys[survey.SurveyId] < lastFullSync.LastSynchronization))
      {
        // Not awaited, so Prepare returns before the request finishes, and any exception it raises
        // stays inside the task.
        Task.Run(async () =>
        {
          var loadSurveyUrl = ScreensUrls.BuildLoadSurveyUrl(survey.SurveyId);
          await _webClientFactory.Create(ScreensUrls.InterviewUrl, _httpClientSession.HttpClientForInternalSever, true)
            .OpenReadAsync(loadSurveyUrl, false);
        });

        // The survey is stamped even if the request later fails, so a failed load is not retried
        // until a newer full sync is recorded.
        _preparedSurveys[survey.SurveyId] = DateTime.UtcNow;
      }
    }
  }
}
