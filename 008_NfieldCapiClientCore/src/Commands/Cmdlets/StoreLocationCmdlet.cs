/*
 * Ends location tracking and stores what was recorded as the interview's LocationInfo para data.
 * NavigateFromInterviewCmdlet later reads that entry to decide on location validation.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using Nfield.Capi.Client.Core.CmdletParameters;
    using Nfield.Capi.Client.Core.Repositories;
    using Ensure = TordeRia.Ensure;

    [CmdletDefinition(CmdletTokens.StoreLocation)]
    internal sealed class StoreLocationCmdlet : CmdletBase<SurveyInterviewIdParameters>
    {
        private readonly ICapiLocationTracker _locationTracker;
        private readonly ISurveyParaDataRepository _surveyParaDataRepository;

        public StoreLocationCmdlet(ICapiLocationTracker locationTracker, ISurveyParaDataRepository surveyParaDataRepository)
        {
            Ensure.ArgumentNotNull(locationTracker, "locationTracker");
            Ensure.ArgumentNotNull(surveyParaDataRepository, "surveyParaDataRepository");
            _locationTracker = locationTracker;
            _surveyParaDataRepository = surveyParaDataRepository;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validated in base class")]
        protected override void Execute(SurveyInterviewIdParameters parameters)
        {
            var locationData = _locationTracker.StopLocationTracking();
            if (locationData != null)
            {
                // Marks the recorded location as taken during the interview. Null data is still
                // stored, without the marker.
                locationData["LocationValidationState"] = "Interview";
            }

            _surveyParaDataRepository.StoreParaData(parameters.SurveyId, parameters.InterviewId, "LocationInfo", locationData);
        }
    }
}
