/*
 * Turns a list of survey items into the cells of the survey list screen and sends the interviewer
 * to the quota, sampling-point or interview pages. ProcessGetSurveyListResult is the entry point.
 * It copies the surveys into SurveyItems and rebuilds SurveyList from them, giving each cell its
 * button text, warning, icon and context menu. It then looks for data from an interrupted
 * interview and asks whether to continue or discard it. Every navigation path first writes
 * SurveyId, and where needed NavigationUrl, onto the shared _currentUser object before calling
 * RootPage, because the target pages and the URL builder read from that object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Utilities;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Maui.App.Views.DataTemplates;
using Nfield.Capi.Client.Maui.Helpers;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Maui.ViewModels.DataTemplates;
using Nfield.Capi.Client.Maui.Views;
using TordeRia;
using TordeRia.Nfield;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Serilog;

namespace Nfield.Capi.Client.Maui.ViewModels.Root;

public class RootSurveyListViewModel : BaseListViewModel, IExpectResult
{
    internal SignInParameter _signInParam;
    private readonly ILogger _logger;
    private readonly IDialogs _dialogs;
    private readonly IInterviewWriter _interviewWriter;
    private readonly IPrepareInterviewingFunction _prepareInterviewingAction;
    private readonly IDiscardOngoingInterviewDataFunction _discardOngoingInterviewDataAction;
    private readonly ILocationManager _locationManager;
    private readonly ICurrentUser _currentUser;
    private readonly INotifications _notifications;
    private readonly IAppCenterEventTraker _appCenterEventTraker;
    private ObservableCollection<ListItemViewCellModel> _surveyList;

    public IList<SurveyItem> SurveyItems { get; internal set; }

    public ObservableCollection<ListItemViewCellModel> SurveyList
    {
        get => _surveyList;
        private set
        {
            _surveyList = value;
            OnPropertyChanged(nameof(SurveyList));
        }
    }

    public RootSurveyListViewModel(
        ILogger logger,
        IDialogs dialogs,
        IGetSurveysFunction getSurveysAction,
        ICommandFactory commandFactory,
        IInterviewWriter interviewWriter,
        IPrepareInterviewingFunction prepareInterviewingAction,
        IDiscardOngoingInterviewDataFunction discardOngoingInterviewDataAction,
        ILocationManager locationManager,
        ICurrentUser currentUser,
        IAppCenterEventTraker appCenterEventTraker)
    {
        Ensure.ArgumentNotNull(dialogs, nameof(dialogs));
        Ensure.ArgumentNotNull(logger, nameof(logger));
        Ensure.ArgumentNotNull(getSurveysAction, nameof(getSurveysAction));
        Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
        Ensure.ArgumentNotNull(interviewWriter, nameof(interviewWriter));
        Ensure.ArgumentNotNull(prepareInterviewingAction, nameof(prepareInterviewingAction));
        Ensure.ArgumentNotNull(discardOngoingInterviewDataAction, nameof(discardOngoingInterviewDataAction));
        Ensure.ArgumentNotNull(locationManager, nameof(locationManager));
        Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
        Ensure.ArgumentNotNull(appCenterEventTraker, nameof(appCenterEventTraker));

        _logger = logger.ForContext(GetType());
        _dialogs = dialogs;
        // The same dialogs object also serves as the toast notifier, so IDialogs has to be
        // convertible to INotifications for this assignment to compile.
        _notifications = dialogs;
        _interviewWriter = interviewWriter;
        _prepareInterviewingAction = prepareInterviewingAction;
        _discardOngoingInterviewDataAction = discardOngoingInterviewDataAction;
        _locationManager = locationManager;
        _currentUser = currentUser;
        _appCenterEventTraker = appCenterEventTraker;
        LoadingText = StringResources.root_survey_loading;
        // SurveyList is assigned here, so the Clear and Add calls in CreateGenericListItem always
        // have a collection to work on.
        SurveyList = new ObservableCollectionListItemViewCellModel();
        // Clears any URL left on the shared user object. NavigateToStartInterview and the
        // ongoing-interview path set it again just before they navigate to WebUI.
        _currentUser.NavigationUrl = null;
    }

    public Task ProcessResultAsync(ViewResult viewResult)
    {
        // A null result shows no toast and still returns a completed task.
        if (viewResult != null)
        {
            _notifications.ShowToast(viewResult.Message);
        }

        return Task.CompletedTask;
    }

    public async Task OpenQuota(SurveyItem survey)
    {
        // A null survey stores an empty id rather than null. The other two navigation methods do
        // the same.
        _currentUser.SurveyId = survey?.SurveyId ?? string.Empty;
        await RootPage.PushAsync(NavigationItemId.Quota, false).ConfigureAwait(false);
    }

    public async Task OpenSamplingPoints(SurveyItem survey)
    {
        _currentUser.SurveyId = survey?.SurveyId ?? string.Empty;
        await RootPage.PushAsync(NavigationItemId.SamplingPoints, false).ConfigureAwait(false);
    }

    public async Task NavigateToStartInterview(SurveyItem survey)
    {
        _currentUser.SurveyId = survey?.SurveyId ?? string.Empty;
        // The URL is built from _currentUser, so SurveyId must be set on the line above before
        // this call.
        _currentUser.NavigationUrl = StringHelper.GetStartInterviewNavigationUrl(StartInterviewType.Start, _currentUser);
        await RootPage.NavigateTo(NavigationItemId.WebUI).ConfigureAwait(false);
    }

    public async Task ProcessGetSurveyListResult(
        IEnumerable<SurveyItem> result,
        ICommand mainActionButtonCommand,
        ICommand testButtonCommand,
        ICommand displayPdfButtonCommand)
    {
        _logger.Debug($"ProcessGetSurveyListResult result: {result}");
        // The sequence is copied into a list so CreateGenericListItem can enumerate it and call
        // Any on it without enumerating the source again.
        SurveyItems = new List<SurveyItem>(result);
        CreateGenericListItem(mainActionButtonCommand, testButtonCommand, displayPdfButtonCommand);
        // The ongoing-interview check runs only after the list has been rebuilt, so the dialog
        // appears over a filled screen.
        await CheckForInterviewTempDataAsync().ConfigureAwait(false);
    }

    private void CreateGenericListItem(
        ICommand mainButtonCommand,
        ICommand testButtonCommand,
        ICommand displayPdfButtonCommand)
    {
        SurveyList.Clear();
        // Worked out once for every survey. It is true only when the device offers location but
        // location is switched off.
        var isLocationDisabled = _locationManager.IsLocationAvailable()
                                 && !_locationManager.IsLocationEnabled();
        foreach (var survey in SurveyItems)
        {
            var imageFileName = "ic_listitem_survey.png";
            var imageTint = ((Color)Application.Current.Resources["DefaultTintColor"]).ToHex();
            // A survey with an aggregated appointment swaps the default survey icon and tint for
            // the calendar icon and the accent tint.
            if (survey.AggregatedAppointment.HasValue)
            {
                imageFileName = "ic_action_today.png";
                imageTint = ((Color)Application.Current.Resources["AccentDark"]).ToHex();
            }

            var hideQuota = false;
            // If the setting is missing, or its value does not parse as a bool, hideQuota stays
            // false.
            var hideQuotaSetting = survey.Settings.FirstOrDefault(s => s.Setting == SurveySettingDefinition.HideQuotaPage);
            if (hideQuotaSetting != null)
            {
                bool.TryParse(hideQuotaSetting.Value, out hideQuota);
            }

            // In the button-text condition && binds tighter than ||. The text is "start" when the
            // survey is Basic with no quota, or when the quota page is hidden; otherwise it is
            // "open". For example, a Basic survey with a quota and no hide setting gets "open".
            var listItem =
                new ListItemViewCellModel(new ListItem
                {
                    Id = survey.SurveyId,
                    IsEnabled = !survey.IsBlocked,
                    Image = ImageSource.FromFile(imageFileName),
                    ImageTintColor = imageTint,
                    Title = survey.SurveyName,
                    Subtitle = StringHelper.GetXOfYString(survey.SyncInfo),
                    Description = survey.WorkPackageDescription ?? string.Empty,
                    MainActionButtonText = survey.SurveyType == SurveyType.Basic && QuotaType.None == survey.QuotaType || hideQuota
                        ? StringResources.root_survey_buttons_start
                        : StringResources.root_survey_buttons_open,
                    WarningText = GetWarningText(survey, isLocationDisabled),
                    ContextMenuItems = GetContextMenu(survey, testButtonCommand, displayPdfButtonCommand)
                })
                {
                    // A blocked survey gets no tap command. This matches IsEnabled being false and
                    // the empty context menu from GetContextMenu.
                    MainActionButtonTapped = !survey.IsBlocked ? mainButtonCommand : null
                };

            SurveyList.Add(listItem);
        }

        // With no surveys, a single placeholder cell with an empty Id, the info icon and an
        // explanatory title is added instead.
        if (!SurveyItems.Any())
        {
            SurveyList.Add(new ListItemViewCellModel(new ListItem
            {
                Id = string.Empty,
                Title = StringResources.empty_surveys_list,
                Image = ImageSource.FromFile("ic_action_info.png")
            }));
        }
    }

    /// <summary>
    /// Temp data is read only after the user answers. If the user continues but the prepare step
    /// returns false, nothing else happens and the temp data is left in place. If the user
    /// declines, the data is handed to the discard function.
    /// </summary>
    private async Task CheckForInterviewTempDataAsync()
    {
        if (_interviewWriter.IsTempCapiInterviewDataPresent())
        {
            var result = await _dialogs.ShowOngoingInterview().ConfigureAwait(false);
            var interviewStartContext = _interviewWriter.GetInterviewTempData();

            if (result)
            {
                _appCenterEventTraker.TrackUIUsage(UiUsage.ContinueOnGoing);
                if (await _prepareInterviewingAction.ExecuteAsync(interviewStartContext,
                        _currentUser.InterviewerId).ConfigureAwait(false))
                {
                    // The ids are copied onto _currentUser before the URL is built, because
                    // GetStartInterviewNavigationUrl reads them from there. The Resume or Start
                    // choice follows the stored context.
                    _currentUser.SurveyId = interviewStartContext.SurveyId;
                    _currentUser.SamplingPointId = interviewStartContext.SamplingPointId;
                    _currentUser.AddressId = interviewStartContext.AddressId;
                    _currentUser.NavigationUrl = StringHelper.GetStartInterviewNavigationUrl(
                        interviewStartContext.IsInterviewingResuming
                            ? StartInterviewType.Resume
                            : StartInterviewType.Start, _currentUser);
                    await RootPage.NavigateTo(NavigationItemId.WebUI).ConfigureAwait(false);
                }
            }
            else
            {
                _appCenterEventTraker.TrackUIUsage(UiUsage.DiscardOnGoing);
                _discardOngoingInterviewDataAction.Execute(interviewStartContext);
            }
        }
    }

    private List<ContextMenuItem> GetContextMenu(
        SurveyItem survey,
        ICommand testButtonCommand,
        ICommand displayPdfButtonCommand)
    {
        // Blocked surveys get no menu entries at all, not even the test entry.
        if (survey.IsBlocked)
        {
            return new List<ContextMenuItem>();
        }

        var list = new List<ContextMenuItem>
        {
            new(ContextMenuId.StartTest, survey.SurveyId, testButtonCommand, true)
        };
        // The instructions entry is added only when the survey carries an instructions PDF.
        if (survey.InstructionsPdf != null)
        {
            list.Add(new ContextMenuItem(ContextMenuId.ShowInstructions, survey.SurveyId, displayPdfButtonCommand, false));
        }

        return list;
    }

    private static string GetWarningText(SurveyItem survey, bool isLocationDisabled)
    {
        // The sync-required warning takes priority over the location warning.
        if (survey.IsBlocked)
        {
            return StringResources.root_survey_warning_sync_required;
        }

        // The location warning needs two things: location is off on the device, and the survey
        // enables location tracking. In every other case the warning text is null.
        if (isLocationDisabled)
        {
            return LocationWarningMustBeShown(survey)
                ? StringResources.root_survey_warning_location
                : null;
        }

        return null;
    }

    /// <summary>
    /// The setting name is compared ordinally, so it must match exactly, including case.
    /// </summary>
    private static bool LocationWarningMustBeShown(SurveyItem survey)
    {
        // A survey without this setting reaches the ?. check and gives false. A value that does
        // not parse gives false.
        bool.TryParse(
            survey.Settings.FirstOrDefault(
                    s => s.Setting.Equals(
                        SurveySettingDefinition.SurveyLocationTracking,
                        StringComparison.Ordinal))
                ?.Value,
            out var value);
        return value;
    }
}
