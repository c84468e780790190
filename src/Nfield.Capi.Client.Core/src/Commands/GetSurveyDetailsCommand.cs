/*
 * Builds the detail view model for one survey and passes it to the completion callback. The survey
 * record is loaded by id, and its settings and translations are attached from their own
 * repositories before the factory call, so the factory receives a fully populated survey. Sync
 * history for the current user is then added. The last full sync is set whenever one exists, and
 * the last partial sync is set only when it is newer than that full sync.
 */
using System;
using TordeRia;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Factories;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.CommandParameters;
using Serilog;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Extensions;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("GetSurveyDetails")]
	public class GetSurveyDetailsCommand : CommandBase<GetSurveyDetailsCommandParameter>
	{
		#region Fields

		private readonly ISurveysRepository _surveysRepository;
		private readonly ISyncHistoryRepository _syncHistoryRepository;
		private readonly ILogger _logger;
		private readonly ISurveyDetailsViewModelFactory _surveyDetailsViewModelFactory;
		private readonly ISurveySettingsRepository _surveySettingsRepository;
		private readonly ISurveyTranslationsRepository _surveyTranslationsRepository;
		/// <summary>
		/// Scopes the sync history lookups in GetLastFullSync and GetLastPartialSync to the
		/// signed-in interviewer.
		/// </summary>
		private readonly ICurrentUser _currentUser;

		#endregion

		#region Constructors

		public GetSurveyDetailsCommand(ISurveysRepository surveysRepository, ISyncHistoryRepository syncHistoryRepository, ILogger logger, ISurveyDetailsViewModelFactory surveyDetailsViewModelFactory, ISurveySettingsRepository surveySettingsRepository, ISurveyTranslationsRepository surveyTranslationsRepository, ICurrentUser currentUser)
		{
			Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
			Ensure.ArgumentNotNull(syncHistoryRepository, "syncHistoryRepository");
			Ensure.ArgumentNotNull(logger, "logger");
			Ensure.ArgumentNotNull(surveyDetailsViewModelFactory, "surveyDetailsViewModelFactory");
			Ensure.ArgumentNotNull(surveySettingsRepository, "surveySettingsRepository");
			Ensure.ArgumentNotNull(surveyTranslationsRepository, "surveyTranslationsRepository");
			Ensure.ArgumentNotNull(currentUser, "currentUser");

			_surveysRepository = surveysRepository;
			_syncHistoryRepository = syncHistoryRepository;
			_surveyDetailsViewModelFactory = surveyDetailsViewModelFactory;
			_logger = logger.ForContext(GetType());
			_surveySettingsRepository = surveySettingsRepository;
			_surveyTranslationsRepository = surveyTranslationsRepository;
			_currentUser = currentUser;
		}
		#endregion

		#region Methods

		protected override void Execute(GetSurveyDetailsCommandParameter parameter, Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(parameter, "parameter");
			Ensure.ArgumentNotNull(onComplete, "onComplete");

			var surveyId = parameter.SurveyId;

			// Execute has no try/catch, so a failure in any repository or in the factory
			// propagates to the caller instead of becoming an Error CommandResult.
			var survey = _surveysRepository.FindSurvey(surveyId);
			// Settings and translations are stored on the survey object before
			// CreateSurveyDetailsViewModel is called, so the factory can read them from the
			// survey.
			survey.Settings = _surveySettingsRepository.GetSurveySettings(surveyId);
			survey.Translations = _surveyTranslationsRepository.GetSurveyTranslations(surveyId);

			_logger.WithCustomProperty("SurveyId", survey.SurveyId).Debug("Getting survey details");

			var lastFull = survey.GetLastFullSync(_syncHistoryRepository, _currentUser);
			var lastPartial = survey.GetLastPartialSync(_syncHistoryRepository, _currentUser);
			var surveyDetails = _surveyDetailsViewModelFactory.CreateSurveyDetailsViewModel(survey);
			// Without a full sync, neither LastSync nor LastCountsSync is set, even when a partial
			// sync exists. For example, with a full sync at 10:00 and a partial at 11:00 both are
			// filled; with a partial at 09:00 only LastSync is filled.
			if (lastFull != null)
			{
				surveyDetails.LastSync = new SyncHistoryViewModel(lastFull);
				if (lastPartial != null && lastPartial.LastSynchronization > lastFull.LastSynchronization)
				{
					surveyDetails.LastCountsSync = new SyncHistoryViewModel(lastPartial);
				}
			}

			onComplete.Invoke(new CommandResult<SurveyDetailsViewModel>(surveyDetails));
		}

		#endregion

	}
}
