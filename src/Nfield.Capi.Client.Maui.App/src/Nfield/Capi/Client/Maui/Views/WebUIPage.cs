/*
 * Hosts a web view that runs the interview screens and turns its page events (appearing,
 * navigating, navigated, back, reload, stop dialog) into commands built by the command factory,
 * which forward to a lazily created WebUIViewModel. Navigation events also adjust the chrome: the
 * toolbar back button and the navigation bar show or hide depending on the URL being loaded. On an
 * interview URL, the back action opens a stop dialog whose radio buttons pick an EndReason before
 * OK stops the interview with it. Arriving at an interview page records a start-time paradata
 * entry once per survey and interview.
 */
#nullable disable
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.Maui.Controls;
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Core.Providers;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Maui.ViewModels;
using TordeRia.Json;
using Serilog;
using System;
using System.Linq;
using System.Windows.Input;

namespace Nfield.Capi.Client.Maui.Views;

public partial class WebUIPage : ContentPage, IDisposable, IBusiable
{
    internal WebUIViewModel ViewModel;
    private readonly ILogger _logger;
    private readonly IAppCenterEventTraker _appCenterEventTraker;
    private readonly ISettingsManager _settingsManager;
    private readonly ILocationManager _locationManager;
    /// <summary>
    /// Written only by the radio-button handler when a button becomes checked; cancelling the
    /// dialog unchecks the buttons but leaves this value as it was, relying on the disabled OK
    /// button instead.
    /// </summary>
    internal WebUIViewModel.EndReason _stopOptionSelected;
    private bool isDisposed;
    private readonly ISurveyParaDataRepository _surveyParaDataRepository;
    internal ICommand BackButtonCommand { get; }
    internal ICommand ReloadCommand { get; }
    internal ICommand AppearingCommand { get; }
    internal ICommand NavigatedCommand { get; }
    internal ICommand NavigatingCommand { get; }
    internal ICommand CancelStopCommand { get; }
    internal ICommand StopCommand { get; }

    /// <summary>
    /// Reads false and ignores writes while ViewModel is null, for example after Dispose has
    /// cleared it.
    /// </summary>
    public bool ShowBusy
    {
        get => ViewModel is { ShowBusy: true };
        set
        {
            if (ViewModel != null)
                ViewModel.ShowBusy = value;
        }
    }

    /// <summary>
    /// Same null-tolerant forwarding as ShowBusy, but to the view model's IsBusy flag, exposed only
    /// through the interface.
    /// </summary>
    bool IBusiable.IsBusy
    {
        get => ViewModel is { IsBusy: true };
        set
        {
            if (ViewModel != null)
                ViewModel.IsBusy = value;
        }
    }

    public WebUIPage(
        ILogger logger,
        IAppCenterEventTraker appCenterEventTraker,
        IEnvironmentFuncs environmentFuncs,
        ISettingsManager settingsManager,
        ICommandFactory commandFactory,
        ICommandProcessor commandProcessor,
        IJsonConverter jsonConverter,
        IAnimationHelper animationHelper,
        INavigationProvider navigationProvider,
        ICurrentUser currentUser,
        ICurrentInterviewRepository currentInterviewRepository,
        ISurveyParaDataRepository surveyParaDataRepository,
        ILocationManager locationManager)
    {
        Ensure.ArgumentNotNull(logger, nameof(logger));
        Ensure.ArgumentNotNull(appCenterEventTraker, nameof(appCenterEventTraker));
        Ensure.ArgumentNotNull(environmentFuncs, nameof(environmentFuncs));
        Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
        Ensure.ArgumentNotNull(commandProcessor, nameof(commandProcessor));
        Ensure.ArgumentNotNull(jsonConverter, nameof(jsonConverter));
        Ensure.ArgumentNotNull(animationHelper, nameof(animationHelper));
        Ensure.ArgumentNotNull(navigationProvider, nameof(navigationProvider));
        Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
        Ensure.ArgumentNotNull(surveyParaDataRepository, nameof(surveyParaDataRepository));
        Ensure.ArgumentNotNull(locationManager, nameof(locationManager));
        InitializeComponent();
        _surveyParaDataRepository = surveyParaDataRepository;
        _logger = logger;
        _appCenterEventTraker = appCenterEventTraker;
        _settingsManager = settingsManager;
        _locationManager = locationManager;
        // The back button starts hidden; NavigatedCommand adds it back only for survey, sampling
        // point or address URLs.
        ToolbarItems.Remove(backButton);
        _appCenterEventTraker.PushEventTrackInfo(EventInfo.StartInterview, DateTime.UtcNow);

        // Created here so BindingContext has a target; NavigatingCommand calls EnsureViewModel
        // again, so a view model cleared by Dispose is rebuilt on the next navigation.
        EnsureViewModel(logger, environmentFuncs, settingsManager, commandProcessor, jsonConverter, navigationProvider, currentUser, currentInterviewRepository, locationManager);

        BindingContext = ViewModel;

        BackButtonCommand = commandFactory.Create(this, nameof(BackButtonCommand), (e) =>
        {
            _logger.Debug($"Running {nameof(BackButtonCommand)} params: {e}");
            // A null Source falls back to an empty URL, which is not an interview URL, so the back
            // action then does nothing.
            string url = ((UrlWebViewSource)webView.Source)?.Url ?? string.Empty;
            // Back never navigates by itself: on interview pages it only fades in the stop dialog,
            // and on any other page it is ignored.
            if (ScreensUrls.IsInterviewUrl(url))
            {
                animationHelper.FadeToShow(overlayStopDialog);
            }
        });

        ReloadCommand = commandFactory.Create(this, nameof(ReloadCommand), (e) =>
        {
            _logger.Debug($"Running {nameof(ReloadCommand)}");
            animationHelper.FadeToHide(overlayStopDialog);
            ViewModel.Reload(webView);
        });

        AppearingCommand = commandFactory.Create(this, nameof(AppearingCommand), async (e) =>
            {
                _logger.Debug($"Running {nameof(AppearingCommand)}");
                await ViewModel.Appearing(webView).ConfigureAwait(false);
            });

        NavigatedCommand = commandFactory.Create(this, nameof(NavigatedCommand), (navigatedEventArgs) =>
        {
            // Skips all work once Dispose has nulled the view model.
            if (ViewModel != null)
            {
                _logger.Debug($"Running {nameof(NavigatedCommand)} params: {navigatedEventArgs}");
                string url = ((WebNavigatedEventArgs)navigatedEventArgs).Url;
                // Removing first and re-adding conditionally keeps the button from being added
                // twice across successive navigations.
                ToolbarItems.Remove(backButton);
                if (ScreensUrls.IsSurveyUrl(url) || ScreensUrls.IsSamplingPointUrl(url) || ScreensUrls.IsAddressUrl(url))
                {
                    ToolbarItems.Add(backButton);
                }

                ViewModel.Navigated(webView, url);

                // A plain substring test, separate from the ScreensUrls checks used for the
                // toolbar.
                if (url.Contains("/Interview/"))
                {
                    _appCenterEventTraker.TrackStartInterview();

                    var surveyStartTimeData = _surveyParaDataRepository.GetParaData(currentUser.SurveyId, currentInterviewRepository.InterviewId);
                    // Stores the start time only when no "InterviewStartTime" entry exists yet for
                    // this survey and interview, so later pages and reloads keep the first
                    // timestamp; the "o" format writes an ISO 8601 round-trip UTC string
                    // independent of culture.
                    if (surveyStartTimeData == null || surveyStartTimeData.Any(p => p.ParaDataType == "InterviewStartTime") == false)
                    {
                        _surveyParaDataRepository.StoreParaData(currentUser.SurveyId, currentInterviewRepository.InterviewId, "InterviewStartTime", DateTime.UtcNow.ToString("o", System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }
        });

        NavigatingCommand = commandFactory.Create(this, nameof(NavigatingCommand), async (navigationEventArgs) =>
            {
                _logger.Debug($"Running {nameof(NavigatingCommand)} params: {navigationEventArgs}");
                // Rebuilds the view model if it is null before forwarding the navigation to it.
                EnsureViewModel(logger, environmentFuncs, settingsManager, commandProcessor, jsonConverter, navigationProvider, currentUser, currentInterviewRepository, locationManager);                
                await ViewModel.Navigating(navigationEventArgs).ConfigureAwait(false);
            });

        CancelStopCommand = commandFactory.Create(this, nameof(CancelStopCommand), (e) =>
        {
            animationHelper.FadeToHide(overlayStopDialog);
        });

        StopCommand = commandFactory.Create(this, "NavigatingCommand", (e) =>
        {
            animationHelper.FadeToHide(overlayStopDialog);

            _logger.Debug($"Running {nameof(StopCommand)} params: {e}");
            // Passes whichever EndReason the radio buttons last selected.
            ViewModel.StopInterview(webView, _stopOptionSelected).ConfigureAwait(true);
        });
    }

    /// <summary>
    /// Creates the view model only when none exists; otherwise the existing instance and its state
    /// are kept.
    /// </summary>
    private void EnsureViewModel(ILogger logger, IEnvironmentFuncs environmentFuncs, ISettingsManager settingsManager,
        ICommandProcessor commandProcessor, IJsonConverter jsonConverter, INavigationProvider navigationProvider,
        ICurrentUser currentUser, ICurrentInterviewRepository currentInterviewRepository, ILocationManager locationManager)
    {
        if (ViewModel == null)
        {
            ViewModel = new WebUIViewModel(logger, settingsManager,
                environmentFuncs, commandProcessor,
                jsonConverter,
                navigationProvider, currentUser, currentInterviewRepository, locationManager);
        }
    }

    internal void WebviewNavigating(object sender, WebNavigatingEventArgs args)
    {
        // The bar is hidden on interview pages and on any URL containing the EndInterview marker,
        // and shown on every other URL.
        bool hasNavigationBar = ScreensUrls.IsInterviewUrl(args.Url) == false && args.Url.Contains(ScreensUrls.EndInterview) == false;

        // Set before NavigatingCommand runs, so the bar changes as soon as navigation starts
        // rather than after the view model handles it.
        NavigationPage.SetHasNavigationBar(this, hasNavigationBar);
        _logger.Debug($"NavigationPage {nameof(NavigationPage.SetHasNavigationBar)}: {hasNavigationBar}");

        NavigatingCommand.Execute(args);
    }

    internal void WebviewNavigated(object sender, WebNavigatedEventArgs e)
    {
        NavigatedCommand.Execute(e);
    }

    internal void OnReloadButtonClicked(object sender, EventArgs e)
    {
        ReloadCommand.Execute(null);
    }

    internal void OnBackButtonClicked(object sender, EventArgs e)
    {
        BackButtonCommand.Execute(null);
    }

    /// <summary>
    /// Returning true consumes the hardware back press so the platform does not pop the page; it is
    /// routed to the same command as the toolbar back button.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        BackButtonCommand.Execute(null);

        return true;
    }

    internal void OnDialogCancelButtonClicked(object sender, EventArgs e)
    {
        // Resets every choice and disables OK, so the next time the dialog opens a reason must be
        // picked again.
        radioTerminate.IsChecked = false;
        radioSuspend.IsChecked = false;
        radioDiscard.IsChecked = false;
        dialogOkButton.IsEnabled = false;
        CancelStopCommand.Execute(null);
    }

    internal void OnDialogOkButtonClicked(object sender, EventArgs e)
    {
        StopCommand.Execute(null);
    }

    /// <summary>
    /// The event fires for both checking and unchecking; only the newly checked button is handled,
    /// and its Value string must match an EndReason name exactly or Enum.Parse throws.
    /// </summary>
    internal void OnColorsRadioButtonCheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        if (e.Value)
        {
            string strEnumselected = (string)(sender as RadioButton).Value;
            // The parsed reason is held in _stopOptionSelected until OK is pressed.
            _stopOptionSelected = (WebUIViewModel.EndReason)Enum.Parse(typeof(WebUIViewModel.EndReason), strEnumselected);
            dialogOkButton.IsEnabled = true;
        }
    }

    protected override void OnAppearing()
    {
        // Pan mode is used only when the keyboard resize setting is off; OnDisappearing switches
        // back to resize unconditionally.
        if (!_settingsManager.GetBool(SettingKey.EnableKeyboardResizeMode))
        {
            (Application.Current as App.App)?.SetPan();
        }

        AppearingCommand.Execute(null);
    }

    protected override void OnDisappearing()
    {
        (Application.Current as App.App)?.SetResize();
    }

    /// <summary>
    /// Standard dispose pattern: the managed cleanup runs once and finalization is suppressed.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Repeated calls do nothing after the first.
        if (isDisposed)
            return;

        if (disposing)
        {
            // Dropping these references means ShowBusy reads false and NavigatedCommand stops
            // working, while NavigatingCommand would still build a fresh view model.
            webView = null;
            reloadButton = null;
            backButton = null;
            ViewModel = null;
            BindingContext = null;
        }
        isDisposed = true;
    }
}
