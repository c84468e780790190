/*
 * Shows the interviewer's survey list and turns the row buttons into actions: starting a real or
 * test interview, opening quotas or sampling points, or showing a survey's instructions PDF. The
 * constructor stores its dependencies, builds the view model as the binding context and only then
 * creates the commands, which are bound to that view model. Each time the page appears, the survey
 * fetch runs and its result goes to OnGetSurveysAction, which gives the list and the three row
 * commands to the view model. Every row handler finds its survey by matching the id string it
 * receives against SurveyItems.
 */
#nullable disable
using Serilog;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Exceptions;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Core.Monitoring.DataContracts;
using Nfield.Capi.Client.Core.Session;
using Nfield.Capi.Client.Core.Utilities;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Maui.ViewModels.DataTemplates;
using Nfield.Capi.Client.Maui.ViewModels.Root;
using Nfield.Capi.Client.Maui.Events;
using Nfield.Capi.Client.Maui.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TordeRia;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Maui.Views.Root;

public partial class RootSurveyListPage
{
    /// <summary>
    /// Assigned in SetUpBindingContext and is the same object as BindingContext; the command
    /// handlers read SurveyItems and SurveyList from it.
    /// </summary>
    internal RootSurveyListViewModel ViewModel;
    
	private readonly ILogger _logger;
	private readonly IDialogs _dialogs;
	private readonly ICommandFactory _commandFactory;
	private readonly IGetSurveysFunction _getSurveysFunction;
	private readonly ISettingsManager _settingsManager;
    private readonly IInterviewWriter _interviewWriter;
    private readonly IPrepareInterviewingFunction _prepareInterviewingAction;
    private readonly IDiscardOngoingInterviewDataFunction _discardOngoingInterviewDataAction;
    private readonly IDisplayPdfDocumentFunction _displayPdfDocumentAction;
    private readonly ILocationManager _locationManager;
    private readonly ICurrentUser _currentUser;
    private readonly IAppCenterEventTraker _appCenterEventTraker;

    internal ICommand AppearingCommand { get; set; }
    internal ICommand MainActionButtonCommand { get; set; }
    internal ICommand TestButtonCommand { get; set; }
    internal ICommand DisplayPdfButtonCommand { get; set; }

    public RootSurveyListPage(
        ILogger logger,
        IDialogs dialogs,
        ICommandFactory commandFactory,
        IGetSurveysFunction getSurveysFunction,
        ISettingsManager settingsManager,
        IInterviewWriter interviewWriter,
        IPrepareInterviewingFunction prepareInterviewingAction,
        IDiscardOngoingInterviewDataFunction discardOngoingInterviewDataAction,
        IDisplayPdfDocumentFunction displayPdfDocumentAction,
        ILocationManager locationManager,
        ICurrentUser currentUser,
        IAppCenterEventTraker appCenterEventTraker,
        IUiUtilities uiUtilities
        )
    {
        Ensure.ArgumentNotNull(logger, "logger");
        Ensure.ArgumentNotNull(dialogs, "dialogs");
        Ensure.ArgumentNotNull(commandFactory, "commandFactory");
        Ensure.ArgumentNotNull(getSurveysFunction, "getSurveysFunction");
        Ensure.ArgumentNotNull(settingsManager, "settingsManager");
        Ensure.ArgumentNotNull(interviewWriter, "interviewWriter");
        Ensure.ArgumentNotNull(prepareInterviewingAction, "prepareInterviewingAction");
        Ensure.ArgumentNotNull(discardOngoingInterviewDataAction, "discardOngoingInterviewDataAction");
        Ensure.ArgumentNotNull(displayPdfDocumentAction, "displayPdfDocumentAction");
        Ensure.ArgumentNotNull(locationManager, "locationManager");
        Ensure.ArgumentNotNull(uiUtilities, "uiUtilities");
        Ensure.ArgumentNotNull(appCenterEventTraker, "appCenterEventTraker");
        Ensure.ArgumentNotNull(currentUser, "currentUser");

        // Serilog's ForContext with the runtime type tags every entry from this page with that
        // type as its source context.
        _logger = logger.ForContext(GetType());
        _dialogs = dialogs;
        _commandFactory = commandFactory;
        _getSurveysFunction = getSurveysFunction;
        _settingsManager = settingsManager;
        _interviewWriter = interviewWriter;
        _prepareInterviewingAction = prepareInterviewingAction;
        _discardOngoingInterviewDataAction = discardOngoingInterviewDataAction;
        _displayPdfDocumentAction = displayPdfDocumentAction;
        _locationManager = locationManager;
        _appCenterEventTraker = appCenterEventTraker;
        _currentUser = currentUser;

        InitializeComponent();

        // Must run before SetUpCommands, because every command is created against ViewModel, which
        // would still be null if the order were swapped.
        SetUpBindingContext();

        SetUpCommands();
    }

    protected override void OnAppearing()
    {
        // Runs on every appearance, so the list is fetched again whenever the user comes back to
        // this page.
        AppearingCommand.Execute(null);
    }

    internal async Task StartInterview(SurveyItem survey, bool isTest)
    {
        // Any quota type other than None counts as having a work package, and only then is
        // QuotaLevels set to the root level id. For example, QuotaType.None gives HasWorkPackage
        // false and QuotaLevels null.
        var parameters = new StartInterviewCommandParameter
        {
            HasWorkPackage = survey.QuotaType != QuotaType.None,
            IsTest = isTest,
            IsInterviewingResuming = false,
            SurveyId = survey.SurveyId,
            QuotaLevels = survey.QuotaType == QuotaType.None ? null : "RootLevelId"
        };

        // Navigation happens only when preparation returns true; otherwise the page stays as it
        // is. ConfigureAwait(true) resumes on the captured context, so navigation continues there.
        if (await _prepareInterviewingAction.ExecuteAsync(parameters, _currentUser.InterviewerId).ConfigureAwait(true))
        {
            await ViewModel.NavigateToStartInterview(survey).ConfigureAwait(true);
        }
    }

    internal void SetUpBindingContext()
    {
        BindingContext = ViewModel = new RootSurveyListViewModel(
                _logger,
                _dialogs,
                _getSurveysFunction,
                _commandFactory,
                _interviewWriter,
                _prepareInterviewingAction,
                _discardOngoingInterviewDataAction,
                _locationManager,
                _currentUser,
                _appCenterEventTraker);
        ViewModel.HasShadow = true;
    }

    /// <summary>
    /// The surveys are read off the page's thread; the row buttons send the survey id back as the
    /// command parameter.
    /// </summary>
    internal void SetUpCommands()
    {
        // The fetch result is handed to OnGetSurveysAction; the three row commands carry no result
        // handler and get the survey id as their parameter.
        AppearingCommand = _commandFactory.Create<IEnumerable<SurveyItem>>(ViewModel, nameof(AppearingCommand), _getSurveysFunction.Execute, OnGetSurveysAction, true, Dispatcher);
        MainActionButtonCommand = _commandFactory.Create(ViewModel, nameof(MainActionButtonCommand), OnMainActionButton);
        TestButtonCommand = _commandFactory.Create(ViewModel, nameof(TestButtonCommand), OnTestButton);
        DisplayPdfButtonCommand = _commandFactory.Create(ViewModel, nameof(DisplayPdfButtonCommand), OnDisplayPdfButton);
    }

    internal void OnGetSurveysAction(IEnumerable<SurveyItem> result)
    {
        _logger.Debug($"Running OnGetSurveyListCommand params: {result}");
        // The returned task is discarded, so this method returns before the view model has
        // finished building the rows. The row commands are passed on so that each row can be bound
        // to them.
        _ = ViewModel.ProcessGetSurveyListResult(result, MainActionButtonCommand, TestButtonCommand, DisplayPdfButtonCommand); 
    }

	private async void OnMainActionButton(object id)
	{
		var stringId = id as string;
		_logger.Debug("Running MainActionButtonCommand params: " + stringId);

		// The command parameter is compared with SurveyId by exact string equality; a parameter
		// that is not a string becomes null through the as cast.
		var survey = ViewModel.SurveyItems.FirstOrDefault(i => i.SurveyId == stringId);
      
		// Choosing a survey clears the sampling point and address, so nothing selected under an
		// earlier survey carries over.
		_currentUser.SurveyId = survey.SurveyId;
		_currentUser.SamplingPointId = null;
		_currentUser.AddressId = null; 
      
		if (survey.SurveyType == SurveyType.Basic)
		{
			// The setting is found by name and its text is parsed with bool.TryParse, which
			// ignores case. A missing, null or unparsable value leaves hideQuotaPage false.
			var hideQuotaPageSetting = survey.Settings.FirstOrDefault(s => s.Setting == (string)SurveySettingDefinition.HideQuotaPage);
			var hideQuotaPage = false;
			if (hideQuotaPageSetting is not null && hideQuotaPageSetting.Value is not null)
				bool.TryParse(hideQuotaPageSetting.Value, out hideQuotaPage);

			// Example: a survey with a quota type and HideQuotaPage "True" skips the quota page
			// and starts a real interview at once.
			if (survey.QuotaType == QuotaType.None || hideQuotaPage)
			{
				_appCenterEventTraker.TrackUIUsage(UiUsage.StartSurvey);
				await StartInterview(survey, false).ConfigureAwait(true);
			}
			else
			{
				// The usage event is tagged "Old" when MultiLevelQuotasEnabled is true and "New"
				// otherwise.
				_appCenterEventTraker.TrackUIUsage(UiUsage.OpenQuota, _settingsManager.GetBool(SettingKey.MultiLevelQuotasEnabled) ? "Old" : "New");
				await ViewModel.OpenQuota(survey).ConfigureAwait(true);
            }
		}
		else
		{
			// Any survey type other than Basic goes to the sampling points list instead of quotas.
			_appCenterEventTraker.TrackUIUsage(UiUsage.OpenSamplingPointsList);
			await ViewModel.OpenSamplingPoints(survey).ConfigureAwait(true);
		}
	}

	private async void OnTestButton(object id)
	{
		var stringId = id as string;
		_logger.Debug("Running TestButtonCommand params: " + stringId);

		var survey = ViewModel.SurveyItems.FirstOrDefault(i => i.SurveyId == stringId);
        
   		// The row is matched on ListItemData.Id rather than SurveyId, and its menu status is
   		// refreshed before the test interview starts.
   		var surveyViewCell = ViewModel.SurveyList.FirstOrDefault(i => i.ListItemData.Id == stringId); 
		surveyViewCell.RefreshMenuStatus();
        
		// A test interview uses the same preparation path as a real one, with only IsTest set to
		// true.
		await StartInterview(survey, true).ConfigureAwait(true);
	}

    private void OnDisplayPdfButton(object id)
    {
        var stringId = id as string;
        _logger.Debug("Running DisplayPdfButtonCommand params: " + stringId);

        var surveyViewCell = ViewModel.SurveyList.FirstOrDefault(i => i.ListItemData.Id == stringId);
        surveyViewCell.RefreshMenuStatus();
        
        var survey = ViewModel.SurveyItems.FirstOrDefault(i => i.SurveyId == stringId);
        // Only the survey's InstructionsPdf value is passed on, and nothing here waits for a
        // result.
        _displayPdfDocumentAction.Execute(survey.InstructionsPdf);
    }
}
