namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System.Linq;
    using Nfield.Capi.Client.Core.CmdletParameters;
    using Nfield.Capi.Client.Core.Repositories;
    using Ensure = TordeRia.Ensure;

    /// <summary>
    /// Replaces a stored survey along with its settings and translations.
    /// </summary>
    [CmdletDefinition(CmdletTokens.StoreSurvey)]
    internal sealed class StoreSurveyCmdlet : CmdletBase<SurveyParameters>
    {
        private readonly ISurveysRepository _surveysRepository;

        public StoreSurveyCmdlet(ISurveysRepository surveysRepository)
        {
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            _surveysRepository = surveysRepository;
        }

        protected override void Execute(SurveyParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            // Before storing the survey, store the settings and translations related to the current survieid.
            // However the old settings for this survey need to be removed first
            var settings = parameters.Survey.Settings.ToList();
            // The old settings and translations are deleted before the survey, and the new ones
            // stored after it. The lists are materialised once so the same items are deleted and
            // then stored.
            _surveysRepository.DeleteSettings(settings);

            // Same thing for translations
            var translations = parameters.Survey.Translations.ToList();
            _surveysRepository.DeleteTranslations(translations);

            // Store Survey
            _surveysRepository.DeleteSurvey(parameters.Survey.SurveyId);
            _surveysRepository.StoreSurvey(parameters.Survey);
            
            // Store related data
            _surveysRepository.StoreSettings(settings);
            _surveysRepository.StoreTranslations(translations);
        }
    }
}
