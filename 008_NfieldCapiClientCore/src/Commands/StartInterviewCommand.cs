/*
 * Starts a new interview or resumes one. Execute reports Ok to the caller before doing the work.
 * It first signals a transition to the state manager and then pauses for 100 ms. Next it starts
 * location tracking with the survey's required accuracy, records the interview start time on the
 * contact when the contact ids are present, prepares the interview repository and navigates into
 * the interview. Since the result has already been sent, an exception in any later step propagates
 * from Execute rather than reaching onComplete.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;
    using System.Linq;
    using System.Threading;

    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.CommandParameters;
    using Nfield.Capi.Client.Core.Commands.Cmdlets;
    using Nfield.Capi.Client.Core.Extensions;
    using Nfield.Capi.Client.Core.Repositories;

    using TordeRia;
    using TordeRia.Counters;

    using SurveySettingDefinition = TordeRia.Nfield.SurveySettingDefinition;

    [CommandDefinition("StartInterview")]
    internal class StartInterviewCommand : CommandBase<StartInterviewCommandParameter>
    {
        private readonly ICmdletInvoker _cmdletInvoker;

        private readonly ICapiLocationTracker _locationTracker;

        private readonly IPerformanceMeter _performanceMeter;

        private readonly IStateManager _stateManager;

        private readonly ISurveySettingsRepository _surveySettingsRepository;

        public StartInterviewCommand(ICmdletInvoker cmdletInvoker, ICapiLocationTracker locationTracker, IPerformanceMeter performanceMeter, IStateManager stateManager, ISurveySettingsRepository surveySettingsRepository)
        {
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(locationTracker, "locationTracker");
            Ensure.ArgumentNotNull(performanceMeter, "performanceMeter");
            Ensure.ArgumentNotNull(stateManager, "stateManager");
            Ensure.ArgumentNotNull(surveySettingsRepository, "surveySettingsRepository");

            _cmdletInvoker = cmdletInvoker;
            _locationTracker = locationTracker;
            _performanceMeter = performanceMeter;
            _stateManager = stateManager;
            _surveySettingsRepository = surveySettingsRepository;
        }

        protected override void Execute(StartInterviewCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            // A performance measurement is started here, but this method does not stop it.
            _performanceMeter.Start("StartInterviewCommand Start Interview");
            
            _stateManager.OnTransitioning();
            // Ok is reported right after the state manager is told about the transition, before
            // any of the interview setup below runs.
            onComplete(CommandResult.Ok);
            // This blocks the executing thread for 100 ms before the setup steps begin.
            Thread.Sleep(100);

            var surveyId = parameter.SurveyId;
            // The survey settings are materialized with ToList, and the location-accuracy entry is
            // read from them as an int.
            var requiredAccuracy = _surveySettingsRepository.GetSurveySettings(surveyId).ToList().GetSettingValue<int>(SurveySettingDefinition.SurveyLocationAccuracy);

            // The first argument is the auto-stop flag, the same one StartLocationTrackingCommand
            // takes from its parameter; here it is always true.
            _locationTracker.StartLocationTracking(true, requiredAccuracy);

            // The start time is recorded only when the address, sampling point and survey ids are
            // all non-empty; if any one is null or empty, this step is skipped.
            if (!string.IsNullOrEmpty(parameter.AddressId) &&
                !string.IsNullOrEmpty(parameter.SamplingPointId) &&
                !string.IsNullOrEmpty(parameter.SurveyId))
            {
                _cmdletInvoker.AddInterviewStartTimeToCurrentContact(parameter.AddressId, parameter.SamplingPointId, parameter.SurveyId);
            }

            // The interviewer id is taken from the static current user that sign-in established.
            var interviewerId = CurrentUser.Current.InterviewerId;
            _cmdletInvoker.SetupCurrentInterviewRepository(parameter);

            // The resuming flag chooses between resuming an existing interview and starting a new
            // one.
            var startType = parameter.IsInterviewingResuming
                                ? StartInterviewType.ResumeInterview
                                : StartInterviewType.NewInterview;

            _cmdletInvoker.NavigateToInterview(surveyId, interviewerId, startType);
        }
    }
}
