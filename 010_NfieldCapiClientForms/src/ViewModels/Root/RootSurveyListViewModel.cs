/*
 * Turns a fetched list of survey items into the bound SurveyList of cells and drives navigation
 * from that list. ProcessGetSurveyListResult stores the items, rebuilds the cells, collapses them
 * and then asks whether leftover interview data should be resumed or discarded. Each navigation
 * method first writes the chosen survey (and, for interviews, a navigation URL) into the shared
 * _currentUser and only then pushes or navigates through RootPage, so the next page reads its
 * context from that object. Cell taps come back through OnElementClickedCallback, which collapses
 * the list around the tapped cell and scrolls to it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.HelperClasses;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Utilities;
using Nfield.Capi.Client.Forms.Helpers;
using Nfield.Capi.Client.Forms.Models;
using Nfield.Capi.Client.Forms.Resources;
using Nfield.Capi.Client.Forms.UI;
using Nfield.Capi.Client.Forms.ViewModels.DataTemplates;
using Nfield.Capi.Client.Forms.Views;
using TordeRia;
using TordeRia.Nfield;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Serilog;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.ViewModels.Root
{
    /// <summary>
    /// The ViewModel for the root page with first ListView for list of surveys.
    /// </summary>
    public class RootSurveyListViewModel : BaseListViewModel, IExpectResult
    {
        #region Fields

        internal SignInParameter _signInParam;
        private readonly ILogger _logger;
        private readonly IDialogs _dialogs;
        private readonly IInterviewWriter _interviewWriter;
        private readonly ISettingsManager _settingsManager;
        private readonly IPrepareInterviewingFunction _prepareInterviewingAction;
        private readonly IDiscardOngoingInterviewDataFunction _discardOngoingInterviewDataAction;
        private readonly ILocationManager _locationManager;
        private readonly IUiUtilities _iUiUtilities;
        private readonly ListView _surveyListView;
        private readonly ICurrentUser _currentUser;
        private readonly INotifications _notifications;
        private readonly IAppCenterEventTraker _appCenterEventTraker;
        /// <summary>
        /// Backing field for SurveyList; after construction the same instance is cleared and
        /// refilled rather than replaced.
        /// </summary>
        private ObservableCollection<ListItemViewCellModel> _surveyList;

        #endregion Fields

        #region Constructor

        public RootSurveyListViewModel(ILogger logger,
                                       IDialogs dialogs,
                                       IGetSurveysFunction getSurveysAction,
                                       ICommandFactory commandFactory,
                                       ISettingsManager settingsManager,
                                       IInterviewWriter interviewWriter,
                                       IPrepareInterviewingFunction prepareInterviewingAction,
                                       IDiscardOngoingInterviewDataFunction discardOngoingInterviewDataAction,
                                       ILocationManager locationManager,
                                       IUiUtilities iUiUtilities,
                                       ListView surveyListView,
                                       ICurrentUser currentUser,
                                       IAppCenterEventTraker appCenterEventTraker,
                                       INotifications notifications)
        {
            // Every dependency is checked by Ensure.ArgumentNotNull before any of them is stored.
            Ensure.ArgumentNotNull(dialogs, nameof(dialogs));
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(getSurveysAction, nameof(getSurveysAction));
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(interviewWriter, nameof(interviewWriter));
            Ensure.ArgumentNotNull(prepareInterviewingAction, nameof(prepareInterviewingAction));
            Ensure.ArgumentNotNull(discardOngoingInterviewDataAction, nameof(discardOngoingInterviewDataAction));
            Ensure.ArgumentNotNull(locationManager, nameof(locationManager));
            Ensure.ArgumentNotNull(iUiUtilities, nameof(iUiUtilities));
            Ensure.ArgumentNotNull(surveyListView, nameof(surveyListView));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
            Ensure.ArgumentNotNull(appCenterEventTraker, nameof(appCenterEventTraker));
            Ensure.ArgumentNotNull(notifications, nameof(notifications));

            // ForContext(GetType()) tags log events with the runtime type, so a subclass logs
            // under its own name.
            _logger = logger.ForContext(GetType());
            _dialogs = dialogs;
            _settingsManager = settingsManager;
            _interviewWriter = interviewWriter;
            _prepareInterviewingAction = prepareInterviewingAction;
            _discardOngoingInterviewDataAction = discardOngoingInterviewDataAction;
            _locationManager = locationManager;
            _iUiUtilities = iUiUtilities;
            _surveyListView = surveyListView;
            _currentUser = currentUser;
            _notifications = notifications;
            _appCenterEventTraker = appCenterEventTraker;
            LoadingText = StringResources.root_survey_loading;
            // Assigned through the property so PropertyChanged fires and bindings attach to this
            // collection from the start.
            SurveyList = new ObservableCollection<ListItemViewCellModel>();
            //Don't process any cached user NavigationUrl
            _currentUser.NavigationUrl = null;
        }

        #endregion Constructor

        #region Interface implementations

        /// <summary>
        /// Processes asynchronously the result of back returning from the page push to show quota in one of the list views.
        /// </summary>
        /// <param name="viewResult">The back returning result. Has only a message.</param>
        public Task ProcessResultAsync(ViewResult viewResult)
        {
            // A null result shows no toast; either way the returned task is already complete.
            if (viewResult != null)
            {
                _notifications.ShowToast(viewResult.Message);
            }
            return Task.CompletedTask;
        }

        #endregion Interface implementations

        #region Properties

        /// <summary>
        /// Copy of the last received surveys; CreateGenericListItem iterates it, so it must be set
        /// before the list is rebuilt.
        /// </summary>
        public IList<SurveyItem> SurveyItems { get; internal set; }

        public ObservableCollection<ListItemViewCellModel> SurveyList
        {
            get { return _surveyList; }
            private set
            {
                _surveyList = value;
                OnPropertyChanged("SurveyList");
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Opens asynchronously the quota page for the chosen survey.
        /// </summary>
        /// <param name="survey">The chosen survey.</param>
        public async Task OpenQuota(SurveyItem survey)
        {
            // A null survey stores a null SurveyId; the quota page reads the survey from
            // _currentUser, so this assignment must come before the push.
            _currentUser.SurveyId = survey?.SurveyId;
            await RootPage.PushAsync(NavigationItemId.Quota, false).ConfigureAwait(false);
        }

        /// <summary>
        /// Opens asynchronously the sampling points page for the chosen survey.
        /// </summary>
        /// <param name="survey">The chosen survey.</param>
        public async Task OpenSamplingPoints(SurveyItem survey)
        {
            // Same pattern as OpenQuota: the sampling points page reads the survey from
            // _currentUser.
            _currentUser.SurveyId = survey?.SurveyId;
            await RootPage.PushAsync(NavigationItemId.SamplingPoints, false).ConfigureAwait(false);
        }

        /// <summary>
        /// Navigates to the interview page with web view control to start a new interview for the chosen survey.
        /// </summary>
        /// <param name="survey">The chosen survey.</param>
        public async Task NavigateToStartInterview(SurveyItem survey)
        {
            _currentUser.SurveyId = survey?.SurveyId;
            // The URL is built from _currentUser, so SurveyId has to be assigned first or the URL
            // would carry the previous survey.
            _currentUser.NavigationUrl = StringHelper.GetStartInterviewNavigationUrl(StartInterviewType.New, _currentUser);
            await RootPage.NavigateTo(NavigationItemId.WebUI).ConfigureAwait(false);
        }

        /// <summary>
        /// Processes the get survey list result.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="mainActionButtonCommand">The main action button command.</param>
        /// <param name="testButtonCommand">The test button command.</param>
        /// <param name="displayPdfButtonCommand">The show pdf command.</param>
        public async Task ProcessGetSurveyListResult(IEnumerable<SurveyItem> result, ICommand mainActionButtonCommand, ICommand testButtonCommand, ICommand displayPdfButtonCommand)
        {
            _logger.Debug($"ProcessGetSurveyListResult result: {result}");
            // new List copies the sequence, so later changes to the source do not reach
            // SurveyItems; a null result makes the List constructor throw ArgumentNullException.
            SurveyItems = new List<SurveyItem>(result);
            CreateGenericListItem(mainActionButtonCommand, testButtonCommand, displayPdfButtonCommand);
            // collapse all
            _iUiUtilities.CollapseAll(SurveyList, null, false);
            // Runs after the list is built, so the ongoing-interview dialog appears over a filled
            // list; the returned task completes only after the user answers and any navigation
            // finishes.
            await CheckForInterviewTempDataAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Creates the survey list.
        /// </summary>
        /// <param name="mainButtonCommand">The main button command.</param>
        /// <param name="testButtonCommand">The test button command.</param>
        /// <param name="displayPdfButtonCommand">The show pdf button command.</param>
        private void CreateGenericListItem(ICommand mainButtonCommand, ICommand testButtonCommand, ICommand displayPdfButtonCommand)
        {
            // Clearing rather than replacing keeps the existing binding on the ListView.
            SurveyList.Clear();
            // Worked out once for all surveys: true only when location is available on the device
            // but switched off. GetWarningText receives it.
            var locationDisabledWithSurveyRequiring = _locationManager.IsLocationAvailable() && !_locationManager.IsLocationEnabled();
            foreach (var survey in SurveyItems)
            {
                string imageStr = "ic_listitem_survey.png";
                // Default icon and tint. A survey with an aggregated appointment gets a different
                // icon and the AccentDark tint instead.
                string imageColorStr = ((Color)Application.Current.Resources["DefaultTintColor"]).ToHex();
                if (survey.AggregatedAppointment != null)
                {
                    imageStr = "ic_action_today.png";
                    imageColorStr = ((Color)Application.Current.Resources["AccentDark"]).ToHex();
                }
                // A Blaise survey with no quota, or a survey whose HideQuotaPage setting parses as
                // true, shows "start" on its main button; every other survey shows "open".
                var start = survey.SurveyType == SurveyType.Blaise && survey.QuotaType == QuotaType.None;
                var hideQuotaPage = false;
                var setting = survey.Settings.FirstOrDefault(s => s.Setting == SurveySettingDefinition.HideQuotaPage);
                if (setting != null)
                {
                    // If TryParse fails, the out value is false. For example, "True" or "true"
                    // hides the quota page, while "yes" or "1" leaves it shown.
                    bool.TryParse(setting.Value, out hideQuotaPage);
                }

                // A blocked survey gets a disabled cell, the sync-required warning, an empty
                // context menu and no main action command.
                var itemToAdd = new ListItemViewCellModel(new ListItem
                {
                    Id = survey.SurveyId,
                    IsEnabled = !survey.IsBlocked,
                    Image = ImageSource.FromFile(imageStr),
                    ImageTintColor = imageColorStr,
                    Title = survey.SurveyName,
                    Subtitle = GetXOfYString(survey.SyncInfo),
                    Description = survey.WorkPackageDescription ?? string.Empty,
                    MainActionButtonText = start || hideQuotaPage ? StringResources.root_survey_buttons_start : StringResources.root_survey_buttons_open,
                    ExpandableAreaTitle = StringResources.list_sync_info_to_sync_counts_title,
                    WarningText = GetWarningText(survey, locationDisabledWithSurveyRequiring),
                    ContextMenuItems = GetContextMenu(survey, testButtonCommand, displayPdfButtonCommand),
                    ExpandableAreaItems = GetExpandableItemListFromCounts(survey.SyncInfo, survey.IsBlocked),
                    ExpandableAreaType = ExpandableType.FullItem
                });

                // A null command leaves a blocked survey's main button without an action.
                itemToAdd.MainActionButtonTapped = survey.IsBlocked ? null : mainButtonCommand;
                
                // The tap handler is attached to each cell, so any cell's expand request reaches
                // OnElementClickedCallback with the cell as sender.
                itemToAdd.OnElementClickedToShow += OnElementClickedCallback;
                SurveyList.Add(itemToAdd);
            }
            //If no survey is available, add a listitem informing about the absence
            if (!SurveyItems.Any())
            {
                // Placeholder cell with an empty Id and no commands, so the list is never blank
                // when there are no surveys.
                SurveyList.Add(new ListItemViewCellModel(new ListItem
                {
                    Id = string.Empty,
                    Title = StringResources.empty_surveys_list,
                    Image = ImageSource.FromFile("ic_action_info.png")
                }));
            }
        }

        internal void OnElementClickedCallback(object o, System.EventArgs e)
        {
            // The 'as' cast yields null for a sender of any other type, and that null is passed on
            // to CollapseAll.
            ListItemViewCellModel model = o as ListItemViewCellModel;
            bool collapsed = _iUiUtilities.CollapseAll(SurveyList, model, false);
            // Scrolls only when CollapseAll returns true, and then centers the tapped cell with
            // animation.
            if (collapsed)
            {
                _iUiUtilities.ListViewScroll(_surveyListView, model, ScrollToPosition.Center, true);
            }
        }

        private async Task CheckForInterviewTempDataAsync()
        {
            // Without temp interview data the method returns at once and no dialog is shown.
            if (_interviewWriter.IsTempCapiInterviewDataPresent())
            {
                var startOngoingInterview = await _dialogs.ShowOngoingInterview().ConfigureAwait(false);
                // Read before branching because both the resume path and the discard path need
                // this context.
                InterviewTempData interviewStartContext = _interviewWriter.GetInterviewTempData();
                if (startOngoingInterview)
                {
                    _appCenterEventTraker.TrackUIUsage(UiUsage.UiResumeOngoing);

                    // When preparation returns false, _currentUser is left unchanged and no
                    // navigation happens.
                    if (await _prepareInterviewingAction.ExecuteAsync(interviewStartContext, _currentUser.InterviewerId).ConfigureAwait(false))
                    {
                        _currentUser.SurveyId = interviewStartContext.SurveyId;
                        _currentUser.SamplingPointId = interviewStartContext.SamplingPointId;
                        _currentUser.AddressId = interviewStartContext.AddressId;
                        // IsInterviewingResuming chooses Resume or New. The URL is built from
                        // _currentUser, so the three ids above must be set first.
                        _currentUser.NavigationUrl = StringHelper.GetStartInterviewNavigationUrl(interviewStartContext.IsInterviewingResuming ? StartInterviewType.Resume : StartInterviewType.New, _currentUser);
                        await RootPage.NavigateTo(NavigationItemId.WebUI).ConfigureAwait(false);
                    }
                }
                else
                {
                    _appCenterEventTraker.TrackUIUsage(UiUsage.UiDiscardOngoing);
                    // The user declined the dialog, so the stored interview context is handed to
                    // the discard function.
                    _discardOngoingInterviewDataAction.Execute(interviewStartContext);
                }
            }
        }

        private List<ContextMenuItem> GetContextMenu(SurveyItem survey, ICommand testButtonCommand, ICommand displayPdfButtonCommand)
        {
            // Blocked surveys get an empty list rather than null, so the cell always has a menu
            // collection to bind.
            if (survey.IsBlocked)
            {
                return new List<ContextMenuItem>();
            }

            // Every unblocked survey gets the StartTest entry.
            var result = new List<ContextMenuItem>
            {
                new ContextMenuItem(ContextMenuId.StartTest, survey.SurveyId, testButtonCommand, false)
            };

            // Only surveys that carry an instructions PDF get the ShowInstructions entry.
            if (survey.InstructionsPdf != null)
            {
                result.Add(new ContextMenuItem(ContextMenuId.ShowInstructions, survey.SurveyId, displayPdfButtonCommand));
            }

            return result;
        }

        /// <summary>
        /// The blocked check comes first, so a blocked survey shows the sync-required text even
        /// when location is disabled.
        /// </summary>
        private static string GetWarningText(SurveyItem survey, bool isLocationDisabled)
        {
            if (survey.IsBlocked)
            {
                return StringResources.root_survey_warning_sync_required;
            }

            if (isLocationDisabled)
            {
                // Location is off, but the survey does not require location tracking, so no
                // warning is shown.
                return !LocationWarningMustBeShown(survey) ? null : StringResources.root_survey_warning_location;
            }

            return null;
        }

        private static bool LocationWarningMustBeShown(SurveyItem survey)
        {
            // A missing location tracking setting gives false; a value that does not
            // parse gives false, so no warning.
            bool.TryParse(survey.Settings.FirstOrDefault(s => s.Setting.Equals(SurveySettingDefinition.SurveyLocationTracking, System.StringComparison.Ordinal))?.Value,
                                                 out bool result);
            return result;
        }

        #endregion Methods
    }
};
