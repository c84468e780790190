/*
 * Abandons the current interview without keeping its answers. It reads the survey, sampling point
 * and address identifiers of the current interview, deletes any paused result stored for that
 * combination, and then clears the current interview. It then navigates to the sampling point
 * page, or to the survey page when there is no sampling point. The identifiers are copied into
 * locals before RemoveCurrentInterview runs, so the navigation parameters still carry them once
 * the current interview is gone.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;
    using ClientData;
    using Newtonsoft.Json.Linq;
    using TordeRia;
    using TordeRia.Nfield;
    using TordeRia.Nfield.Models;
    using Nfield.Capi.Client.Core.CommandParameters;
    using Nfield.Capi.Client.Core.Nancy;
    using Nfield.Capi.Client.Core.Repositories;

    [CommandDefinition("AbortInterviewWithoutSaving")]
    public class AbortInterviewWithoutSavingCommand : CommandWithoutParametersBase
    {
        #region Attributes

        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly Providers.INavigationProvider _navigationProvider;
        private readonly ICurrentInterviewManager _currentInterviewManager;

        #endregion Attributes

        #region Constructor

        public AbortInterviewWithoutSavingCommand(
            ICurrentInterviewRepository currentInterviewRepository,
            IInterviewResultsRepository interviewResultsRepository,
            Providers.INavigationProvider navigationProvider,
            ICurrentInterviewManager currentInterviewManager)
        {
            Ensure.ArgumentNotNull(currentInterviewRepository, "currentInterviewRepository");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            Ensure.ArgumentNotNull(navigationProvider, "navigationProvider");
            Ensure.ArgumentNotNull(currentInterviewManager, "currentInterviewManager");

            _currentInterviewRepository = currentInterviewRepository;
            _interviewResultsRepository = interviewResultsRepository;
            _navigationProvider = navigationProvider;
            _currentInterviewManager = currentInterviewManager;
        }

        #endregion Constructor

        #region Public methods

        protected override void Execute(Action<CommandResult> onComplete)
        {
            Unused.Parameters(onComplete);
            var surveyId = _currentInterviewRepository.SurveyId;
            var samplingPointId = _currentInterviewRepository.SamplingPointId;
            var addressId = _currentInterviewRepository.AddressId;

            // The paused result is looked up by all three identifiers together; when none is
            // stored, the lookup gives null and deletion is skipped.
            InterviewResult interview = _interviewResultsRepository.FindPausedInterview(surveyId, samplingPointId, addressId);
            if (interview != null)
            {
                _interviewResultsRepository.DeleteResult(interview);
            }

            // Runs after the paused result is deleted, so both the stored result and the in-memory
            // interview are gone before navigation starts.
            this._currentInterviewManager.RemoveCurrentInterview();

            // These values are passed to the destination page; DataSaved is false because nothing
            // from this interview is kept.
            var parameters = new JObject
                             {
                                 { "SurveyId", surveyId },
                                 { "SamplingPointId", samplingPointId },
                                 { "RedirectFromEndInterview", true },
                                 { "DataSaved", false }
                             };

            // A null or empty sampling point id sends the user to the survey page. For example,
            // SamplingPointId "" goes to SurveyPage and "SP1" goes to SamplingPointPage.
            var url = string.IsNullOrEmpty(samplingPointId) ?
                          ScreensUrls.SurveyPage : ScreensUrls.SamplingPointPage;

            this._navigationProvider.GoToUrl(url, parameters, surveyId, false);
        }

        #endregion Public methods
    }
}
