/*
 * Assembles the details of one survey. It loads the survey, runs the survey preparer on it,
 * attaches settings and translations from the repository, and turns the result into a view model
 * through the factory. Sync history is then attached: the last full sync, plus the last partial
 * sync only when that one is newer. There is no try/catch, so errors from any step propagate out
 * of Execute.
 */
using System;
using Nfield.Capi.Client.Core.Model;
using TordeRia;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using Nfield.Capi.Client.Core.CommandParameters;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.Factories;
using Serilog;
using Nfield.Capi.Client.Core.Extensions;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetSurveyDetails")]
    public class GetSurveyDetailsCommand : CommandBase<GetSurveyDetailsCommandParameter>
    {
        private readonly ISurveysRepository _surveysRepository;
        private readonly ISyncHistoryRepository _syncHistoryRepository;
        readonly ILogger _logger;
        private readonly ISurveyDetailsViewModelFactory _surveyDetailsViewModelFactory;
        private readonly ISurveyPreparer _surveyPreparer;

        public GetSurveyDetailsCommand(
            ISurveysRepository surveysRepository,
            ISyncHistoryRepository syncHistoryRepository,
            ILogger logger,
            ISurveyDetailsViewModelFactory surveyDetailsViewModelFactory, 
            ISurveyPreparer surveyPreparer
            )
        {
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(syncHistoryRepository, "syncHistoryRepository");
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(surveyDetailsViewModelFactory, "surveyDetailsViewModelFactory");
            Ensure.ArgumentNotNull(surveyPreparer, "surveyPreparer");
            _surveysRepository = surveysRepository;
            _syncHistoryRepository = syncHistoryRepository;
            _surveyDetailsViewModelFactory = surveyDetailsViewModelFactory;
            _logger = logger.ForContext(GetType());
            _surveyPreparer = surveyPreparer;
        }

        protected override void Execute(GetSurveyDetailsCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            var surveyId = parameter.SurveyId;
            var surveyData = _surveysRepository.FindSurvey(surveyId);
            // Prepare runs on the survey as loaded. Settings and Translations are assigned only
            // afterwards, so they replace whatever those properties held when Prepare ran.
            _surveyPreparer.Prepare(surveyData);
            surveyData.Settings = _surveysRepository.GetSurveySettings(surveyId);
            surveyData.Translations = _surveysRepository.GetSurveyTranslations(surveyId);

            _logger.WithCustomProperty("SurveyId", surveyData.SurveyId).Debug(
                    "Getting survey details");

            // Each result is checked for null below, and a missing one leaves the matching view
            // model property unset.
            var lastSuccessfulFullSync = surveyData.GetLastFullSync(_syncHistoryRepository);
            var lastSuccessfulPartialSync = surveyData.GetLastPartialSync(_syncHistoryRepository);

            var surveyDetailsViewModel = _surveyDetailsViewModelFactory.CreateSurveyDetailsViewModel(surveyData);
            // A partial sync is shown only when a full sync exists and the partial one is later.
            // Example: a full sync at 10:00 and a partial at 11:00 set both LastSync and
            // LastCountsSync. A partial at 09:00, or any partial with no full sync, leaves
            // LastCountsSync unset.
            if (lastSuccessfulFullSync != null)
            {
                surveyDetailsViewModel.LastSync = new SyncHistoryViewModel(lastSuccessfulFullSync);
                if (lastSuccessfulPartialSync != null && lastSuccessfulPartialSync.LastSynchronization > lastSuccessfulFullSync.LastSynchronization)
                {
                    surveyDetailsViewModel.LastCountsSync = new SyncHistoryViewModel(lastSuccessfulPartialSync);
                }
            }

            onComplete.Invoke(new CommandResult<SurveyDetailsViewModel>(surveyDetailsViewModel));
        }
    }
}
