using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Nfield.Capi.Client.Core.Api;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.Business.RootInterviewing;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Enums;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Forms.Resources;
using Nfield.Capi.Client.Forms.UI;
using Nfield.Capi.Client.Forms.Utilities;
using Nfield.Capi.Client.Forms.ViewModels.Root;
using Nfield.Constants;
using SurveySettingDefinition = TordeRia.Nfield.SurveySettingDefinition;
using TordeRia.Nfield.Core.Shared;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TordeRia;
using TordeRia.Utilities.Extensions;

#pragma warning disable 1591

namespace Nfield.Capi.Client.Forms.Views.Root
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootSurveyListPage : ContentPage
    {
        internal RootSurveyListViewModel ViewModel;
        private readonly Serilog.ILogger _logger;
        private readonly IDialogs _dialogs;
        private readonly ICommandFactory _commandFactory;
        private readonly IGetSurveysFunction _getSurveysFunction;
        private readonly ISettingsManager _settingsManager;
        private readonly IInterviewWriter _interviewWriter;
        private readonly IPrepareInterviewingFunction _prepareInterviewingAction;
        private readonly IDiscardOngoingInterviewDataFunction _discardOngoingInterviewDataAction;
        private readonly IDisplayPdfDocumentFunction _displayPdfDocumentAction;
        private readonly ILocationManager _locationManager;
        private readonly IUiUtilities _uiUtilities;
        private readonly ICurrentUser _currentUser;
        private readonly IAppCenterEventTraker _appCenterEventTraker;

        internal ICommand AppearingCommand { get; set; }

        internal ICommand MainActionButtonCommand { get; set; }

        internal ICommand TestButtonCommand { get; set; }

        internal ICommand DisplayPdfButtonCommand { get; set; }

        public RootSurveyListPage(Serilog.ILogger logger, 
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
            IUiUtilities uiUtilities)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(dialogs, nameof(dialogs));
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(getSurveysFunction, nameof(getSurveysFunction));
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(interviewWriter, nameof(interviewWriter));
            Ensure.ArgumentNotNull(prepareInterviewingAction, nameof(prepareInterviewingAction));
            Ensure.ArgumentNotNull(discardOngoingInterviewDataAction, nameof(discardOngoingInterviewDataAction));
            Ensure.ArgumentNotNull(displayPdfDocumentAction, nameof(displayPdfDocumentAction));
            Ensure.ArgumentNotNull(locationManager, nameof(locationManager));
            Ensure.ArgumentNotNull(uiUtilities, nameof(uiUtilities));
            Ensure.ArgumentNotNull(appCenterEventTraker, nameof(appCenterEventTraker));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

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
            _uiUtilities = uiUtilities;
            _appCenterEventTraker = appCenterEventTraker;
            _currentUser = currentUser;

            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            SetUpBindingContext();

            SetUpCommands();

            Task.Run(async () =>
             {
                 await Task.Delay(200).ConfigureAwait(true);
                 AppearingCommand.Execute(null);
             });
		}

        internal async Task StartInterview(SurveyItem survey, bool isTest)
        {
            var context = new StartInterviewCommandParameter
            {
                HasWorkPackage = survey.QuotaType != QuotaType.Individual,
                IsTest = isTest,
                IsInterviewingResuming = false,
                SurveyId = survey.SurveyId,
                QuotaLevels = survey.QuotaType != QuotaType.Individual
                                ? "RootLevelId"
                                : null
            };

            if (await _prepareInterviewingAction.ExecuteAsync(context, _currentUser.InterviewerId).ConfigureAwait(false))
            {
                await ViewModel.NavigateToStartInterview(survey);
            }
		}

        protected override void OnDisappearing()
        {
            ViewModel = null;
        }

        internal void SetUpBindingContext()
        {
            BindingContext = ViewModel = new RootSurveyListViewModel(
                _logger,
                _dialogs,
                _getSurveysFunction,
                _commandFactory,
                _settingsManager,
                _interviewWriter,
                _prepareInterviewingAction,
                _discardOngoingInterviewDataAction,
                _locationManager, 
                _uiUtilities, 
                ListViewSurvey,
                _currentUser,
                _appCenterEventTraker,
                BaseContent);

            ViewModel.HasShadow = true;
        }

        internal void OnGetSurveysAction(IEnumerable<SurveyItem> result)
        {
            _logger.Debug($"Running OnGetSurveyListCommand params: {result}");
            ViewModel.ProcessGetSurveyListResult(result, MainActionButtonCommand, TestButtonCommand, DisplayPdfButtonCommand);
        }
        private async void OnMainActionButton(object id)
        {
            var stringId = id as string;
            _logger.Debug($"Running {nameof(MainActionButtonCommand)} params: {stringId}");
            _uiUtilities.CollapseAll(ViewModel.SurveyList);

            var surveyItem = ViewModel.SurveyItems.FirstOrDefault(i => i.SurveyId == stringId);
            _currentUser.SurveyId = surveyItem.SurveyId;
            _currentUser.SamplingPointId = null;
            _currentUser.AddressId = null;
            if (surveyItem.SurveyType == SurveyType.Telephone)
            {
                var hideQuotaPageSetting = surveyItem.Settings.FirstOrDefault(s => s.Setting == SurveySettingDefinition.HideQuotaPage);
                var parseResultHideQuotaPage = false;

                if (hideQuotaPageSetting != null && hideQuotaPageSetting.Value != null)
                {
                    bool.TryParse(hideQuotaPageSetting.Value, out parseResultHideQuotaPage);
                }

                if (surveyItem.QuotaType == QuotaType.Individual || parseResultHideQuotaPage == true)
                {
                    _appCenterEventTraker.TrackUIUsage(UiUsage.Telephone);
                    await this.StartInterview(surveyItem, false).ConfigureAwait(true);
                }
                else
                {
                    _appCenterEventTraker.TrackUIUsage(UiUsage.TelephoneOpenQuota, _settingsManager.GetBool(SettingKey.QuotaCell) ? "Old" : "New");
                    await ViewModel.OpenQuota(surveyItem);
                }
            }
            else
            {
                _appCenterEventTraker.TrackUIUsage(UiUsage.F2FOpenSamplingPoints);
                await ViewModel.OpenSamplingPoints(surveyItem);
            }
        }

        private async void OnTestButton(object id)
        {
            var stringId = id as string;
            _logger.Debug($"Running {nameof(TestButtonCommand)} params: {stringId}");
            var surveyItem = ViewModel.SurveyItems.FirstOrDefault(i => i.SurveyId == stringId);

            await this.StartInterview(surveyItem, true).ConfigureAwait(true);
        }

        private void OnDisplayPdfButton(object id)
        {
            var stringId = id as string;
            _logger.Debug($"Running {nameof(DisplayPdfButtonCommand)} params: {stringId}");
            var surveyItem = ViewModel.SurveyItems.FirstOrDefault(i => i.SurveyId == stringId);
            _displayPdfDocumentAction.Execute(surveyItem.InstructionsPdf);
        }
    }
}
