/*
 * Sends the client to the interview screen for a survey, either starting or resuming it. Execute
 * builds the route from the survey id, the interviewer id, the current user's domain id and a
 * start or resume segment. It then waits for the interview service and navigates, passing the
 * current page's parameters along.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System.Globalization;
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.CmdletParameters;
    using Nfield.Capi.Client.Core.CommandParameters;
    using Nfield.Capi.Client.Core.Providers;

    [CmdletDefinition(CmdletTokens.NavigateToInterview)]
    internal sealed class NavigateToInterviewCmdlet : CmdletBase<NavigateToInterviewParameters>
    {
        private readonly IContextProvider _contextProvider;
        private readonly Infrastructure.IInterviewServiceManager _interviewServiceManager;
        private readonly INavigationProvider _navigationProvider;

        public NavigateToInterviewCmdlet(
            IContextProvider contextProvider,
            Infrastructure.IInterviewServiceManager interviewServiceManager,
            INavigationProvider navigationProvider)
        {
            _contextProvider = contextProvider;
            _interviewServiceManager = interviewServiceManager;
            _navigationProvider = navigationProvider;
        }

        protected override void Execute(NavigateToInterviewParameters parameters)
        {
            TordeRia.Ensure.ArgumentNotNull(parameters, "parameters");

            string surveyId = parameters.SurveyId;
            string interviewerId = parameters.InterviewerId;
            // Only Resume maps to "resume"; every other StartInterviewType value gets "start".
            string interviewStart = parameters.StartInterviewType == StartInterviewType.Resume ? "resume" : "start";

            // Example: survey "S1", interviewer "I7", domain "D2" and Resume give the interview
            // URL followed by "/S1/I7/D2/resume".
            string url = string.Format(
                CultureInfo.InvariantCulture,
                "{0}/{1}/{2}/{3}/{4}",
                ScreensUrls.InterviewUrl,
                surveyId,
                interviewerId,
                CurrentUser.Current.DomainId,
                interviewStart);

            // The result of WaitForRunning is not checked here, so navigation goes ahead after it
            // returns either way.
            _interviewServiceManager.WaitForRunning();
            _navigationProvider.GoToUrl(url, _contextProvider.CurrentPageParameters, surveyId, false);
        }
    }
}
