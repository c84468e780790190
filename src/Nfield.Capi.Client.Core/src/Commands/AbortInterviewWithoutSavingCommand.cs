/*
 * Discards the interview at the current address without keeping its data. Any paused result for
 * the current survey, sampling point and address is deleted together with its audit logs. The
 * current interview and web cache are then cleaned through a cmdlet. Finally the app goes back to
 * the sampling point page, or to the survey page when no sampling point is set. The navigation
 * data tells the target page that it was reached from ending an interview and that nothing was
 * saved.
 */
using System;
using TordeRia;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Providers;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Commands
{
    /// <summary>
    /// Registered under the command name "AbortInterviewWithoutSaving"; it takes no parameters.
    /// </summary>
    [CommandDefinition("AbortInterviewWithoutSaving", false)]
    public class AbortInterviewWithoutSavingCommand : CommandWithoutParametersBase
    {
        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly INavigationProvider _navigationProvider;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ISurveyAuditLogsRepository _surveyAuditLogsRepository;

        public AbortInterviewWithoutSavingCommand(ICmdletInvoker cmdletInvoker, ICurrentInterviewRepository currentInterviewRepository, IInterviewResultsRepository interviewResultsRepository, INavigationProvider navigationProvider, ISurveyAuditLogsRepository surveyAuditLogsRepository)
        {
            Ensure.ArgumentNotNull(currentInterviewRepository, nameof(currentInterviewRepository));
            Ensure.ArgumentNotNull(interviewResultsRepository, nameof(interviewResultsRepository));
            Ensure.ArgumentNotNull(navigationProvider, nameof(navigationProvider));
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
            Ensure.ArgumentNotNull(surveyAuditLogsRepository, nameof(surveyAuditLogsRepository));

            _currentInterviewRepository = currentInterviewRepository;
            _interviewResultsRepository = interviewResultsRepository;
            _navigationProvider = navigationProvider;
            _cmdletInvoker = cmdletInvoker;
            _surveyAuditLogsRepository = surveyAuditLogsRepository;
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
            // The completion callback is not invoked; the command finishes by navigating.
            Unused.Parameters(onComplete);

            // The three ids are read into locals before the clean-up cmdlet runs, so the deletion
            // and the navigation below use the values held when the command started.
            var surveyId = _currentInterviewRepository.SurveyId;
            var samplingPointId = _currentInterviewRepository.SamplingPointId;
            var addressId = _currentInterviewRepository.AddressId;

            var pausedInterview = _interviewResultsRepository.FindPausedInterview(surveyId, samplingPointId, addressId);

            // With no paused interview there is nothing stored to remove, and the clean-up and
            // navigation still run.
            if (pausedInterview != null)
            {
                _interviewResultsRepository.DeleteResult(pausedInterview);
                // Audit logs are removed by survey id and the interview id of the same paused
                // interview whose result was just deleted.
                _surveyAuditLogsRepository.DeleteAuditLogsForInterview(surveyId, pausedInterview.InterviewId);
            }

            _cmdletInvoker.CleanCurrentInterviewAndWebCache();

            var data = new JObject
            {
                ["SurveyId"] = surveyId,
                ["SamplingPointId"] = samplingPointId,
                ["RedirectFromEndInterview"] = true,
                ["DataSaved"] = false
            };

            // A null or empty sampling point id, e.g. "", sends the user to the survey page; any
            // other value, such as "SP1", sends them to the sampling point page.
            var url = string.IsNullOrEmpty(samplingPointId) ? ScreensUrls.SurveyPage : ScreensUrls.SamplingPointPage;

            _navigationProvider.GoToUrl(url, data, surveyId);
        }
    }
}
