/*
 * Opens the interview screen for a survey, keeping the current page parameters. The URL is built
 * from the survey id, the interviewer id, the current user's domain id and a start or resume mode.
 */
using System.Globalization;

using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Core.Providers;

using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("NavigateToInterview")]
    internal sealed class NavigateToInterviewCmdlet : CmdletBase<NavigateToInterviewParameters>
    {
        private readonly IContextProvider _contextProvider;
        private readonly IInterviewServiceManager _interviewServiceManager;
        private readonly INavigationProvider _navigationProvider;
        private readonly ICurrentUser _currentUser;

        public NavigateToInterviewCmdlet(
            IContextProvider contextProvider,
            IInterviewServiceManager interviewServiceManager,
            INavigationProvider navigationProvider,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(contextProvider, nameof(contextProvider));
            Ensure.ArgumentNotNull(interviewServiceManager, nameof(interviewServiceManager));
            Ensure.ArgumentNotNull(navigationProvider, nameof(navigationProvider));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _contextProvider = contextProvider;
            _interviewServiceManager = interviewServiceManager;
            _navigationProvider = navigationProvider;
            _currentUser = currentUser;
        }

        protected override void Execute(NavigateToInterviewParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            var surveyId = parameters.SurveyId;
            var interviewerId = parameters.InterviewerId;
            // Only the Resume value gives "resume"; every other start type gives "start".
            var startType = parameters.StartInterviewType == CommandParameters.StartInterviewType.Resume ? "resume" : "start";

            // Example: survey S1, interviewer I1, domain D1 and resume give InterviewUrl +
            // "/S1/I1/D1/resume". Invariant culture keeps the formatting independent of the device
            // locale.
            var navigationUrl = string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}/{3}/{4}",
                ScreensUrls.InterviewUrl, surveyId, interviewerId, _currentUser.DomainId, startType);

            // Blocks until the interview service reports that it is running, then navigates. Its
            // return value is not checked here.
            _interviewServiceManager.WaitForServiceRunning();
            _navigationProvider.GoToUrl(navigationUrl, _contextProvider.CurrentPageParameters, surveyId);
        }
    }
}
