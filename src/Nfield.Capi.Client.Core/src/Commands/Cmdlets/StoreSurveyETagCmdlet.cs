/*
 * Copies the survey's live package ETag setting onto one interview's results, so the stored
 * interview result carries the ETag value held for its survey at that moment.
 */
using System;
using System.Globalization;
using System.Linq;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("StoreSurveyETag")]
    internal sealed class StoreSurveyETagCmdlet : CmdletBase<SurveyInterviewIdParameters>
    {
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly ISurveySettingsRepository _surveySettingsRepository;

        public StoreSurveyETagCmdlet(IInterviewResultsRepository interviewResultsRepository, ISurveySettingsRepository surveySettingsRepository)
        {
            Ensure.ArgumentNotNull(interviewResultsRepository, nameof(interviewResultsRepository));
            Ensure.ArgumentNotNull(surveySettingsRepository, nameof(surveySettingsRepository));

            _interviewResultsRepository = interviewResultsRepository;
            _surveySettingsRepository = surveySettingsRepository;
        }

        protected override void Execute(SurveyInterviewIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            // SingleOrDefault throws if the setting is present twice; if it is absent, the result
            // is null.
            var eTagSetting =
                _surveySettingsRepository.GetSurveySettings(parameters.SurveyId).SingleOrDefault(s=>s.Setting == SurveySettingDefinition.SurveyPackageLiveETagSetting.Name);

            // The value is parsed as a 64-bit integer with invariant culture, e.g. "12345" becomes
            // 12345. A missing setting stores null, a setting whose value is null gives 0 from
            // Convert, and non-numeric text makes Convert throw.
            long? eTag = eTagSetting == null ? null :(long?)Convert.ToInt64(eTagSetting.Value, CultureInfo.InvariantCulture);

            _interviewResultsRepository.StoreSurveyETag(parameters.SurveyId, parameters.InterviewId, eTag);
        }
    }
}
