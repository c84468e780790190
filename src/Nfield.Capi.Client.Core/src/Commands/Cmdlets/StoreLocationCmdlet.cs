/*
 * Ends location capture for a survey and stores the captured location as the interview's
 * LocationInfo para data. NavigateFromInterviewCmdlet later reads that entry to decide on location
 * validation.
 */
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Localization;
using Nfield.Capi.Client.Core.Repositories;

using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("StoreLocation")]
    internal sealed class StoreLocationCmdlet : CmdletBase<SurveyInterviewIdParameters>
    {
        private readonly ISurveyLocationCapture _surveyLocationCapture;
        private readonly ISurveyParaDataRepository _surveyParaDataRepository;

        public StoreLocationCmdlet(ISurveyLocationCapture surveyLocationCapture,
            ISurveyParaDataRepository surveyParaDataRepository)
        {
            Ensure.ArgumentNotNull(surveyLocationCapture, nameof(surveyLocationCapture));
            Ensure.ArgumentNotNull(surveyParaDataRepository, nameof(surveyParaDataRepository));

            _surveyLocationCapture = surveyLocationCapture;
            _surveyParaDataRepository = surveyParaDataRepository;
        }

        protected override void Execute(SurveyInterviewIdParameters parameters)
        {
            // The captured location may be null.
            var location = _surveyLocationCapture.StopLocationCapture(parameters.SurveyId);
            if (location != null)
            {
                // Tags the location with the state value "Interview" before it is stored.
                location["LocationValidationState"] = "Interview";
            }

            // The entry is stored even when the location is null.
            _surveyParaDataRepository.StoreParaData(parameters.SurveyId, parameters.InterviewId, "LocationInfo", location);
        }
    }
}
