/*
 * Shows the interviewer's sampling points and routes a tap on one to the next step of fieldwork.
 * The constructor builds the view model first, then three commands bound to it. The appearing
 * command reloads the points through the injected function and hands them to the view model. The
 * main action stores the chosen point on the shared current-user object and then goes one of three
 * ways: to the address list, to the quota page, or straight into an interview once preparation
 * succeeds. The instructions command shows the point's image.
 */
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Maui.Helpers;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.ViewModels.DataTemplates;
using Nfield.Capi.Client.Maui.ViewModels.SamplingPoints;
using Serilog;
using TordeRia;
using TordeRia.Nfield;
using System.Windows.Input;

namespace Nfield.Capi.Client.Maui.Views.SamplingPoint;

public partial class SamplingPointListPage : ContentPage
{
    /// <summary>
    /// Replaced on each call to SetUpBindingContext. The commands below are created with the
    /// instance that exists at construction time.
    /// </summary>
    internal SamplingPointListViewModel _viewModel;
    private readonly ILogger _logger;
    private readonly ICurrentUser _currentUser;
    private readonly IPrepareInterviewingFunction _prepareInterviewingFunction;
    private readonly IGetSurveyFunction _getSurveyFunction;
    private readonly INotifications _notifications;

    public ICommand AppearingCommand { get; }

    public ICommand MainActionButtonCommand { get; }

    public ICommand DisplayInstructionsButtonCommand { get; }

    public SamplingPointListPage(ILogger logger,
            IGetSamplingPointsFunction getSamplingPointsFunction,
            ICommandFactory commandFactory,
            IMainNavigationPage mainNavigationPage,
            IDisplayImageFunction displayImageFunction,
            ICurrentUser currentUser,
            IPrepareInterviewingFunction prepareInterviewingFunction,
            IGetSurveyFunction getSurveyFunction,
            INotifications notifications)
    {
        Ensure.ArgumentNotNull(logger, nameof(logger));
        Ensure.ArgumentNotNull(getSamplingPointsFunction, nameof(getSamplingPointsFunction));
        Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
        Ensure.ArgumentNotNull(mainNavigationPage, nameof(mainNavigationPage));
        Ensure.ArgumentNotNull(displayImageFunction, nameof(displayImageFunction));
        Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
        Ensure.ArgumentNotNull(prepareInterviewingFunction, nameof(prepareInterviewingFunction));
        Ensure.ArgumentNotNull(getSurveyFunction, nameof(getSurveyFunction));
        Ensure.ArgumentNotNull(notifications, nameof(notifications));

        InitializeComponent();

        // Log entries from this page are tagged with the page's runtime type.
        _logger = logger.ForContext(GetType());
        _currentUser = currentUser;
        _prepareInterviewingFunction = prepareInterviewingFunction;
        _getSurveyFunction = getSurveyFunction;
        _notifications = notifications;

        // Must run before the commands are created, because each command is given _viewModel and
        // would otherwise receive null.
        SetUpBindingContext();
        // Runs the fetch with a busy indicator, then passes the resulting points to
        // OnGetSamplingPointsAction through the page's Dispatcher.
        AppearingCommand = commandFactory.Create<IEnumerable<SamplingPointItem>>(_viewModel, nameof(AppearingCommand), getSamplingPointsFunction.Execute, OnGetSamplingPointsAction, showBusy: true, Dispatcher);
        MainActionButtonCommand = commandFactory.Create(_viewModel, nameof(MainActionButtonCommand), async id =>
        {
            string stringId = id as string;

            _logger.Debug("Running MainActionButtonCommand params: " + stringId);
            // Assumes the id matches a loaded point. The lookup uses the view model's current
            // list, so it depends on the last appearing load.
            SamplingPointItem selectedSamplingPoint = _viewModel.SamplingPoints.Find(i => i.SamplingPointId == stringId);

            _currentUser.SamplingPointId = selectedSamplingPoint.SamplingPointId;
            // Clears any earlier address choice, so a new point never carries over an address from
            // a previous point.
            _currentUser.AddressId = null;

            // Points of surveys worked by address always go to the address list. Other survey
            // types go to the quota page or straight to an interview.
            if (selectedSamplingPoint.SurveyType == SurveyType.EuroBarometer || selectedSamplingPoint.SurveyType == SurveyType.EuroBarometerAdvanced)
            {
                await mainNavigationPage.PushAsync(NavigationItemId.Addresses, false).ConfigureAwait(false);
            }
            else
            {
                // Survey-specific flag kept by the view model. When it is true, the quota page is
                // skipped and the interview is prepared here instead.
                bool hideQuotaPage = _viewModel.GetHideQuotaPage(selectedSamplingPoint.SurveyId);

                if (hideQuotaPage)
                {
                    var startInterviewCommandParameter = new StartInterviewCommandParameter
                    {
                        HasWorkPackage = _getSurveyFunction.Execute(selectedSamplingPoint.SurveyId)?.QuotaType is QuotaType quotaType && quotaType != default,
                        IsTest = false,
                        IsInterviewingResuming = false,
                        SurveyId = selectedSamplingPoint.SurveyId,
                        QuotaLevels = "",
                        SamplingPointId = _currentUser.SamplingPointId
                    };

                    // Interviewing starts only when preparation returns true. On false the user
                    // stays on this page.
                    if (await _prepareInterviewingFunction.ExecuteAsync(startInterviewCommandParameter, _currentUser.InterviewerId).ConfigureAwait(false))
                    {
                        await StartInterviewing(selectedSamplingPoint.SurveyId);
                    }
                }
                else
                {
                    await mainNavigationPage.PushAsync(NavigationItemId.Quota, false).ConfigureAwait(false);
                }
            }
        });

        DisplayInstructionsButtonCommand = commandFactory.Create(_viewModel, nameof(DisplayInstructionsButtonCommand), id =>
        {
            string stringId = id as string;
            _logger.Debug("Running DisplayInstructionsButtonCommand params: " + stringId);
            // Refreshes the menu state of the tapped row before the image is shown.
            ListItemViewCellModel foundPointMenuItem = _viewModel.SamplingPointList.FirstOrDefault(i => i.ListItemData.Id == stringId);
            foundPointMenuItem.RefreshMenuStatus();

            SamplingPointItem selectedSamplingPoint = _viewModel.SamplingPoints.Find(i => i.SamplingPointId == stringId);
            // The point is looked up by the same id in the model list, which is separate from the
            // displayed cell list.
            displayImageFunction.Execute(selectedSamplingPoint.ImagePath);
        });

        async Task StartInterviewing(string surveyId)
        {
            // SurveyId is set first because the URL on the next line is built from the
            // current-user object.
            _currentUser.SurveyId = surveyId;
            _currentUser.NavigationUrl = StringHelper.GetStartInterviewNavigationUrl(StartInterviewType.Start, _currentUser);
            await mainNavigationPage.NavigateTo(NavigationItemId.WebUI).ConfigureAwait(false);
        }
    }

    protected override void OnAppearing()
    {
        // Runs on every appearance, so returning to this page reloads the list.
        AppearingCommand.Execute(null);
    }

    internal void SetUpBindingContext()
    {
        BindingContext = _viewModel = new SamplingPointListViewModel(_logger, _notifications, _getSurveyFunction);
    }

    public void OnGetSamplingPointsAction(IEnumerable<SamplingPointItem> result)
    {
        _logger.Debug($"Running OnGetSamplingPointsAction params: {result}");
        // Both button commands go to the view model with the result, so rebuilt items use the same
        // command instances.
        _viewModel.ProcessGetSamplingPointListResult(result, MainActionButtonCommand, DisplayInstructionsButtonCommand);
    }
}
