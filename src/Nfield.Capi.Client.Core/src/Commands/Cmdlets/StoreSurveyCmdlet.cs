/*
 * Replaces a survey's locally stored definition, settings and translations with the copy carried
 * in the parameters. Settings and translations are deleted first, then the survey row. Only after
 * that are the survey, its settings and its translations stored, in that order, so new rows are
 * written once the old ones are gone.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("StoreSurvey")]
    internal sealed class StoreSurveyCmdlet : CmdletBase<SurveyParameters>
    {
        private readonly ISurveysRepository _surveysRepository;
        private readonly ISurveySettingsRepository _surveySettingsRepository;
        private readonly ISurveyTranslationsRepository _surveyTranslationsRepository;

        public StoreSurveyCmdlet(
            ISurveysRepository surveysRepository,
            ISurveySettingsRepository surveySettingsRepository,
            ISurveyTranslationsRepository surveyTranslationsRepository)
        {
            Ensure.ArgumentNotNull(surveysRepository, nameof(surveysRepository));
            Ensure.ArgumentNotNull(surveySettingsRepository, nameof(surveySettingsRepository));
            Ensure.ArgumentNotNull(surveyTranslationsRepository, nameof(surveyTranslationsRepository));

            _surveysRepository = surveysRepository;
            _surveySettingsRepository = surveySettingsRepository;
            _surveyTranslationsRepository = surveyTranslationsRepository;
        }

        protected override void Execute(SurveyParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            // Settings and Translations are each copied into a list once, and that same list goes
            // to the delete call and later to the store call. A null Settings or Translations
            // collection makes the List constructor throw. For Settings this happens before
            // anything is deleted.
            var settings = new List<SurveySettingModel>(parameters.Survey.Settings);
            _surveySettingsRepository.DeleteSettings(parameters.Survey.SurveyId, settings);

            var translations = new List<SurveyTranslationModel>(parameters.Survey.Translations);
            _surveyTranslationsRepository.DeleteTranslations(parameters.Survey.SurveyId, translations);

            // The survey row is removed after its settings and translations, and the new survey is
            // stored before its dependent data is written back.
            _surveysRepository.DeleteSurvey(parameters.Survey.SurveyId);

            _surveysRepository.StoreSurvey(parameters.Survey);
            _surveySettingsRepository.StoreData(parameters.Survey.SurveyId, settings);
            _surveyTranslationsRepository.StoreData(parameters.Survey.SurveyId, translations);
        }
    }
}
