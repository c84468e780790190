/*
 * Hosts a web view for the interview screens and turns its navigation events, the back buttons and
 * a stop dialog into commands built by the command factory, each of which hands work to a lazily
 * created view model. A Navigating event first shows or hides the navigation bar and then runs
 * NavigatingCommand, which recreates the view model if it is missing. A Navigated event rebuilds
 * the toolbar back button from the new URL and records an interview start time once per interview.
 * The stop dialog is an overlay that the animation helper fades in and out; a checked radio button
 * stores the chosen end reason, which StopCommand later passes to the view model.
 */
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Core.Providers;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Forms.Resources;
using Nfield.Capi.Client.Forms.UI;
using Nfield.Capi.Client.Forms.ViewModels;
using TordeRia;
using TordeRia.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebUIPage : ContentPage, IDisposable, IBusiable
    {
        /// <summary>
        /// Created by EnsureViewModel and set to null by Dispose, so the members below that use it
        /// check it for null first.
        /// </summary>
        internal WebUIViewModel ViewModel;
        private readonly ILogger _logger;
        private readonly IAppCenterEventTraker _appCenterEventTraker;
        private readonly ISettingsManager _settingsManager;
        /// <summary>
        /// Set only when a stop-dialog radio button becomes checked. It keeps its last value after
        /// Cancel, but OK stays disabled until an option is checked again.
        /// </summary>
        internal WebUIViewModel.EndReason _stopOptionSelected;
        /// <summary>
        /// Makes a second call to Dispose a no-op.
        /// </summary>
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
        /// Forwards to the view model; it reads as false and ignores writes while no view model
        /// exists, for example after Dispose.
        /// </summary>
        public bool ShowBusy
        {
            get
            {
                return ViewModel != null && ViewModel.ShowBusy;
            }
            set
            {
                if (ViewModel != null)
                {
                    ViewModel.ShowBusy = value;
                }
            }
        }

        /// <summary>
        /// Explicit interface implementation with the same null handling as ShowBusy.
        /// </summary>
        bool IBusiable.IsBusy
        {
            get
            {
                return ViewModel != null && ViewModel.IsBusy;
            }
            set
            {
                if (ViewModel != null)
                {
                    ViewModel.IsBusy = value;
                }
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
            ISurveyParaDataRepository surveyParaDataRepository)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(appCenterEventTraker, nameof(appCenterEventTraker));
            Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(commandProcessor, nameof(commandProcessor));
            Ensure.ArgumentNotNull(jsonConverter, nameof(jsonConverter));
            Ensure.ArgumentNotNull(animationHelper, nameof(animationHelper));
            Ensure.ArgumentNotNull(navigationProvider, nameof(navigationProvider));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
            Ensure.ArgumentNotNull(surveyParaDataRepository, nameof(surveyParaDataRepository));

            // Creates the XAML controls such as backButton, webView and overlayStopDialog, so it
            // must run before any line below touches them.
            InitializeComponent();
            
            _surveyParaDataRepository = surveyParaDataRepository;
            _logger = logger;
            _appCenterEventTraker = appCenterEventTraker;
            this._settingsManager = settingsManager;
            // The back toolbar item starts hidden; NavigatedCommand adds it back only for survey,
            // sampling point and address URLs.
            this.ToolbarItems.Remove(backButton);

            _appCenterEventTraker.PushEventTrackInfo(EventInfo.InterviewPage, DateTime.UtcNow);

            // The view model is created and bound before any command exists, so the first handlers
            // already have it.
            this.EnsureViewModel(logger, environmentFuncs, settingsManager, commandProcessor, jsonConverter, navigationProvider, currentUser, currentInterviewRepository);
            this.BindingContext = ViewModel;

            this.BackButtonCommand = commandFactory.Create(this, nameof(BackButtonCommand), (e) =>
            {
                _logger.Debug($"Running {nameof(BackButtonCommand)} params: {e}");

                // A null source gives an empty URL, which is not an interview URL, so back then
                // does nothing.
                string url = ((UrlWebViewSource)this.webView.Source)?.Url ?? string.Empty;
                // Back opens the stop dialog only on an interview screen; on every other URL it
                // has no effect.
                if (ScreensUrls.IsInterviewUrl(url))
                {
                    animationHelper.FadeToShow(overlayStopDialog).ConfigureAwait(false);
                }
            });

            this.ReloadCommand = commandFactory.Create(this, nameof(ReloadCommand), (e) =>
            {
                _logger.Debug($"Running {nameof(ReloadCommand)}");
                // Hides the stop dialog first, so a reload never leaves the overlay showing.
                animationHelper.FadeToHide(overlayStopDialog).ConfigureAwait(false);
                ViewModel.Reload(webView);
            });

            this.AppearingCommand = commandFactory.Create(this, nameof(AppearingCommand), async (e) =>
            {
                this._logger.Debug($"Running {nameof(AppearingCommand)}");
                await ViewModel.Appearing(webView).ConfigureAwait(false);
            });

            this.NavigatedCommand = commandFactory.Create(this, nameof(NavigatedCommand), (navigatedEventArgs) =>
            {
                // After Dispose clears the view model, a late Navigated event is skipped without
                // error.
                if (ViewModel != null)
                {
                    this._logger.Debug($"Running {nameof(NavigatedCommand)} params: {navigatedEventArgs}");

                    var navigated = (WebNavigatedEventArgs)navigatedEventArgs;
                    var url = navigated.Url;

                    // Removing before adding keeps at most one back button, whichever page the web
                    // view came from.
                    this.ToolbarItems.Remove(backButton);

                    if (ScreensUrls.IsSurveyUrl(url) || ScreensUrls.IsSamplingPointUrl(url) || ScreensUrls.IsAddressUrl(url))
                    {
                        this.ToolbarItems.Add(this.backButton);
                    }

                    this.ViewModel.Navigated(webView, url);

                    // A case-sensitive substring test; any URL that contains "/Interview/" counts
                    // as an interview page.
                    if (url.Contains("/Interview/"))
                    {
                        _appCenterEventTraker.TrackStartInterview();

                        var interviewStartTimeParaData = _surveyParaDataRepository
                            .GetParaData(currentUser.SurveyId, currentInterviewRepository.InterviewId);
                        
                        // The start time is written only when no InterviewStartTime entry exists
                        // yet for this survey and interview, so returning to interview pages keeps
                        // the first time. It is stored in UTC in the "o" round-trip format with
                        // invariant culture.
                        if (interviewStartTimeParaData == null || interviewStartTimeParaData.Any(p => p.ParaDataType == "InterviewStartTime") == false)
                        {
                            _surveyParaDataRepository
                                .StoreParaData(currentUser.SurveyId, currentInterviewRepository.InterviewId, "InterviewStartTime", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
                        }
                    }
                }
            });

            this.NavigatingCommand = commandFactory.Create(this, nameof(NavigatingCommand), async (navigationEventArgs) =>
            {
                this._logger.Debug($"Running {nameof(NavigatingCommand)} params: {navigationEventArgs}");
                // Navigating can fire after Dispose has cleared the view model, so the view model
                // is recreated here from the constructor arguments that this lambda captured.
                this.EnsureViewModel(logger, environmentFuncs, settingsManager, commandProcessor, jsonConverter, navigationProvider, currentUser, currentInterviewRepository);
                await ViewModel.Navigating(navigationEventArgs).ConfigureAwait(false);
            });

            this.CancelStopCommand = commandFactory.Create(this, nameof(CancelStopCommand), (e) =>
            {
                animationHelper.FadeToHide(overlayStopDialog).ConfigureAwait(false);
            });

            this.StopCommand = commandFactory.Create(this, nameof(NavigatingCommand), (e) =>
            {
                animationHelper.FadeToHide(overlayStopDialog).ConfigureAwait(false);
                this._logger.Debug($"Running {nameof(StopCommand)} params: {e}");
                // Passes the end reason picked in the dialog; OK can only be pressed once a radio
                // button has set it.
                this.ViewModel.StopInterview(this.webView, this._stopOptionSelected).ConfigureAwait(true);
            });
        }

        /// <summary>
        /// Creates the view model only when none exists; it never replaces one that is already
        /// there.
        /// </summary>
        private void EnsureViewModel(
            ILogger logger,
            IEnvironmentFuncs environmentFuncs,
            ISettingsManager settingsManager,
            ICommandProcessor commandProcessor,
            IJsonConverter jsonConverter,
            INavigationProvider navigationProvider,
            ICurrentUser currentUser,
            ICurrentInterviewRepository currentInterviewRepository)
        {
            if (this.ViewModel == null)
            {
                this.ViewModel = new WebUIViewModel(logger, settingsManager, environmentFuncs, commandProcessor, jsonConverter, navigationProvider, currentUser, currentInterviewRepository);
            }
        }

        internal void WebviewNavigating(object sender, WebNavigatingEventArgs args)
        {
            // The navigation bar is hidden on interview and end-interview URLs and shown on every
            // other URL. For example, a URL that contains ScreensUrls.EndInterview gives false.
            bool showBackButton = !ScreensUrls.IsInterviewUrl(args.Url) && !args.Url.Contains(ScreensUrls.EndInterview);

            NavigationPage.SetHasNavigationBar(this, showBackButton);

            this._logger.Debug($"NavigationPage SetHasNavigationBar: {showBackButton}");

            // The navigation bar is set before the command runs, so the page layout changes even
            // while the view model is still busy with the navigation.
            this.NavigatingCommand.Execute(args);
        }

        internal void WebviewNavigated(object sender, WebNavigatedEventArgs e)
        {
            this.NavigatedCommand.Execute(e);
        }

        internal void OnReloadButtonClicked(object sender, EventArgs e)
        {
            this.ReloadCommand.Execute(null);
        }

        internal void OnBackButtonClicked(object sender, EventArgs e)
        {
            this.BackButtonCommand.Execute(null);
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so the page is not popped; the press
        /// behaves exactly like the toolbar back button.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            this.BackButtonCommand.Execute(null);
            return true;
        }

        internal void OnDialogCancelButtonClicked(object sender, EventArgs e)
        {
            // Clears every option and disables OK, so the next time the dialog opens a fresh
            // choice is needed.
            this.radioTerminate.IsChecked = false;
            this.radioSuspend.IsChecked = false;
            this.radioDiscard.IsChecked = false;
            this.dialogOkButton.IsEnabled = false;
            this.CancelStopCommand.Execute(null);
        }

        internal void OnDialogOkButtonClicked(object sender, EventArgs e)
        {
            this.StopCommand.Execute(null);
        }

        internal void OnColorsRadioButtonCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // CheckedChanged fires both when a button is checked and when it is unchecked; only
            // the checked button acts.
            if (e.Value)
            {
                // The radio button's Value must be a string that names an EndReason member
                // exactly; Enum.Parse is case-sensitive here and throws on any other text.
                string value = (string)(sender as RadioButton).Value;
                this._stopOptionSelected = (WebUIViewModel.EndReason)Enum.Parse(typeof(WebUIViewModel.EndReason), value);
                dialogOkButton.IsEnabled = true;
            }
        }

        protected override void OnAppearing()
        {
            // The window resizes for the soft keyboard only when that setting is on;
            // OnDisappearing sets it back to pan every time.
            if (_settingsManager.GetBool(SettingKey.ScrollForKeyboard))
            {
                WindowSoftInputModeAdjustManager.SetResize();
            }

            this.AppearingCommand.Execute(null);
        }
        
        protected override void OnDisappearing()
        {
            WindowSoftInputModeAdjustManager.SetPan();
        }

        /// <summary>
        /// Standard dispose pattern; there is no finalizer work, so suppressing finalization only
        /// skips the GC bookkeeping.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The isDisposed check makes repeated calls harmless, and references are released only
        /// when the call comes from Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Dropping the control and view model references lets them be collected;
                // NavigatedCommand then returns early, while NavigatingCommand would create a new
                // view model.
                this.webView = null;
                this.reloadButton = null;
                this.backButton = null;
                this.ViewModel = null;
                this.BindingContext = null;
            }

            this.isDisposed = true;
        }
    }
}
