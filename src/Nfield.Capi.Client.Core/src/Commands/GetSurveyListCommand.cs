/*
 * Returns the domain's surveys as view models sorted by survey name, and may first offer to resume
 * an interview left in temporary storage. The class is marked obsolete in favour of the forms
 * GetSurveys command. A failure while loading or building the view models is logged and reported
 * as an Error result carrying the exception message. A failure while checking for the ongoing
 * interview is caught and logged separately, so it does not stop the list from being returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia;
using Nfield.Capi.Client.Core.Factories;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Utilities;
using Nfield.Capi.Client.Core.FormsInterfaces;

namespace Nfield.Capi.Client.Core.Commands
{
	[Obsolete("Replaced in forms with CommandNames.GetSurveys")]
	[CommandDefinition("GetSurveyList")]
	public class GetSurveyListCommand : CommandWithoutParametersBase
	{
		#region Fields

		private readonly ISettingsManager _settingsManager;
		private readonly ILogger _logger;
		private readonly ISurveysRepository _surveysRepository;
		private readonly ISurveyViewModelFactory _surveyViewModelFactory;
		private readonly IDialogPlugin _dialogPlugin;
		private readonly IInterviewWriter _interviewWriter;

		#endregion

		#region Constructors

		public GetSurveyListCommand(ILogger logger, ISurveysRepository surveysRepository, ISurveyViewModelFactory surveyViewModelFactory, IDialogPlugin dialogPlugin, IInterviewWriter interviewWriter, ISettingsManager settingsManager)
		{
			Ensure.ArgumentNotNull(logger, "logger");
			Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
			Ensure.ArgumentNotNull(surveyViewModelFactory, "surveyViewModelFactory");
			Ensure.ArgumentNotNull(dialogPlugin, "dialogPlugin");
			Ensure.ArgumentNotNull(interviewWriter, "interviewWriter");
			Ensure.ArgumentNotNull(settingsManager, "settingsManager");

			_surveysRepository = surveysRepository;
			_surveyViewModelFactory = surveyViewModelFactory; 
			_logger = logger.ForContext(GetType());
			_dialogPlugin = dialogPlugin;
			_interviewWriter = interviewWriter;
			_settingsManager = settingsManager;
		}
		#endregion

		#region Methods

		protected override void Execute(Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(onComplete, "onComplete");

			try
			{
				// OrderBy is lazy: the sort runs when Count() enumerates the sequence for the log,
				// and again when Select(...).ToList() builds the view models.
				var surveys = _surveysRepository.FindSurveysForDomain().OrderBy(s => s.SurveyName);

				_logger.WithCustomProperty("SurveyCount", surveys.Count()).Debug("Getting surveys");

				var viewModels = surveys.Select(surveyData => _surveyViewModelFactory.CreateSurveyViewModel(surveyData)).ToList();
				// The resume dialog is requested only when automated interview storing is enabled.
				// It is requested before onComplete, so it comes ahead of delivering the list.
				if (_settingsManager.GetBool(SettingKey.EnableInterviewAutomatedStoring)) 
				{
				ShowOngoingInterviewDialog();
				}
				onComplete.Invoke(new CommandResult<IEnumerable<SurveyViewModel>>(viewModels));
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "GetSurveyListCommand exception");
				onComplete.Invoke(new CommandResult(new CommandStatus(CommandStatusCode.Error, ex.Message)));
			}
		}

		/// <summary>
		/// Has its own try/catch, so an error reading temporary interview data is only logged, and
		/// Execute still completes with the survey list.
		/// </summary>
		private void ShowOngoingInterviewDialog()
		{
			try
			{
				if (_interviewWriter.IsTempCapiInterviewDataPresent())
				{
					var tempData = _interviewWriter.GetInterviewTempData();

					_dialogPlugin.ShowResumeOngoingInterviewDialog(tempData);
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "GetSurveyListCommand retreive ongoing interview exception");
			}
		}

		#endregion
	}
}
