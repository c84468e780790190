/*
 * Hosts the client's web view inside the Android activity and drives it through the activity
 * lifecycle. OnCreate builds the web view, restores any state saved in the bundle and starts the
 * local web server. Once the server is listening, the initial page is loaded: the sign-in page
 * unless a saved page was restored, and interview pages first wait on the interview service.
 * OnSaveInstanceState and RestoreState share one set of bundle keys; OnPause and OnResume stop and
 * restart script polling; OnDestroy releases media, server and service and removes the event
 * handlers. The other lifecycle methods use the web view, so OnCreate must run first.
 */
namespace Nfield.Capi.Client.Core.UI
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Threading.Tasks;

    using global::Android.Views;
    using Newtonsoft.Json.Linq;
    using Nfield.Capi.Client.Core.Android;
    using Nfield.Capi.Client.Core.Commands;
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Infrastructure;
    using Nfield.Capi.Client.Core.Media;
    using Nfield.Capi.Client.Core.Plugins;
    using Nfield.Capi.Client.Core.Providers;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Json;

    using Serilog;

    [Binding(typeof(ICapiClientUI))]
    public class CapiClientUI : ICapiClientUI
    {
        private readonly ILogger _log;

        private readonly ICapiClientActivity _activity;

        private readonly IWebViewFactory _webViewFactory;

        private readonly ILightweightWebserverEngine _webServer;

        private readonly ICommandProcessor _commandProcessor;

        private readonly IInterviewServiceManager _interviewServiceManager;

        private readonly IApplicationSettings _applicationSettings;

        private readonly IApplicationSettingsUI _applicationSettingsUi;

        private readonly IAndroidPreferenceManager _androidPreferenceManager;

        private readonly IAudioPlayer _audioPlayer;

        private readonly IAudioRecorder _audioRecorder;

        private readonly IDialogPlugin _dialogPlugin;

        private readonly IJsonConverter _jsonConverter;

        private readonly IReloadUIContainer _reloadUiHandler;

        private readonly IContextProvider _contextProvider;

        /// <summary>
        /// Null until InitializeWebView runs during OnCreate.
        /// </summary>
        private IWebView _webView;

        /// <summary>
        /// The page loaded once the web server is listening. It starts as the sign-in URL and may
        /// be replaced by a page saved in the bundle.
        /// </summary>
        private string _initialUrl;

        public CapiClientUI(
            ILogger log,
            ICapiClientActivity activity,
            IWebViewFactory webViewFactory,
            ILightweightWebserverEngine webserver,
            ICommandProcessor commandProcessor,
            IInterviewServiceManager interviewServiceManager,
            IApplicationSettings applicationSettings,
            IApplicationSettingsUI applicationSettingsUi,
            IAndroidPreferenceManager androidPreferenceManager,
            IAudioPlayer audioPlayer,
            IAudioRecorder audioRecorder,
            IContextProvider contextProvider,
            IDialogPlugin dialogPlugin,
            IJsonConverter jsonConverter,
            IReloadUIContainer reloadUiHandler)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(activity, "activity");
            Ensure.ArgumentNotNull(webViewFactory, "webViewFactory");
            Ensure.ArgumentNotNull(webserver, "webserver");
            Ensure.ArgumentNotNull(commandProcessor, "commandProcessor");
            Ensure.ArgumentNotNull(interviewServiceManager, "interviewServiceManager");
            Ensure.ArgumentNotNull(applicationSettings, "applicationSettings");
            Ensure.ArgumentNotNull(applicationSettingsUi, "applicationSettingsUi");
            Ensure.ArgumentNotNull(androidPreferenceManager, "androidPreferenceManager");
            Ensure.ArgumentNotNull(audioPlayer, "audioPlayer");
            Ensure.ArgumentNotNull(audioRecorder, "audioRecorder");
            Ensure.ArgumentNotNull(contextProvider, "contextProvider");
            Ensure.ArgumentNotNull(dialogPlugin, "dialogPlugin");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            Ensure.ArgumentNotNull(reloadUiHandler, "reloadUiHandler");

            _log = log.ForContext(GetType());
            _activity = activity;
            _webViewFactory = webViewFactory;
            _webServer = webserver;
            _commandProcessor = commandProcessor;
            _interviewServiceManager = interviewServiceManager;
            _applicationSettings = applicationSettings;
            _applicationSettingsUi = applicationSettingsUi;
            _androidPreferenceManager = androidPreferenceManager;
            _audioPlayer = audioPlayer;
            _audioRecorder = audioRecorder;
            _contextProvider = contextProvider;
            _dialogPlugin = dialogPlugin;
            _jsonConverter = jsonConverter;
            _reloadUiHandler = reloadUiHandler;

            _initialUrl = ScreensUrls.SignInUrl;

            // These three handlers are removed again in DetachEventSubscriptions during OnDestroy;
            // the parameter and the _applicationSettingsUi field are the same object, so removal
            // matches.
            applicationSettingsUi.SynchronizationUrlChanged += SynchronizationUrlChanged;
            _applicationSettings.DeviceSpeedupChanged += OnDeviceSpeedupChanged;
            _applicationSettings.InterviewAutomatedStoringSettingChanged += OnInterviewAutomatedStoringSettingChanged;
        }

        private void OnWebViewReload(object sender, EventArgs e)
        {
            _dialogPlugin.ReleaseDialog();
        }

        private void SynchronizationUrlChanged(object sender, SynchronizationUrlChangedEventArgs e)
        {
            // Changing the synchronization URL signs the current user out.
            _commandProcessor.ProcessCommand(typeof(SignOutCommand));
        }

        public void OnCreate(Android.IBundle bundle)
        {
            // The web view is created before the restore and the server start, because the
            // listening handler loads pages into it. The server starts after RestoreState so that
            // the restored page is the one loaded.
            InitializeWebView();

            if (bundle != null)
            {
                RestoreState(bundle);
            }

            StartLightWeightWebServer();
            _androidPreferenceManager.SetDefaultSettingValues();
        }

        private void RestoreState(Android.IBundle bundle)
        {
            _log.Verbose("Restoring Bundle State");
            var initialUrl = bundle.GetString("CurrentPage");
            var speedupDeviceLastSetValue = bundle.GetString("SpeedupDevice");

            // A missing saved page keeps the sign-in URL.
            _initialUrl = initialUrl ?? _initialUrl;
            // SpeedupDevice is saved as bool.ToString text such as "True", which Boolean.Parse
            // turns back into a bool. A missing or empty value leaves the setting unchanged.
            if (!String.IsNullOrEmpty(speedupDeviceLastSetValue))
            {
                _applicationSettings.SpeedupDevice = Boolean.Parse(speedupDeviceLastSetValue);
            }

            // Android returns false for a missing boolean key, so state saved without this key
            // turns automated storing off.
            _applicationSettings.InterviewAutomatedStoringEnabled = bundle.GetBoolean("InterviewAutomatedStoringEnabled");

            var currentPage = bundle.GetString("CurrentPageParameters");
            // Parameters are stored as JSON text; no saved text means no parameters.
            _contextProvider.CurrentPageParameters = currentPage != null ? JObject.Parse(currentPage) : null;

            RestoreSignInData(bundle);
        }

        private static void RestoreSignInData(Android.IBundle bundle)
        {
            // CurrentUser.Current is replaced only when the saved state marks a signed-in user;
            // otherwise it is left as it is.
            if (bundle.GetBoolean("IsSignedIn"))
            {
                var currentUser = new CurrentUser
                {
                    DomainId = bundle.GetString("DomainId"),
                    DomainName = bundle.GetString("DomainName"),
                    InterviewerId = bundle.GetString("InterviewerId"),
                    UserName = bundle.GetString("UserName"),
                    Password = bundle.GetString("Password"),
                    EncryptionKey = bundle.GetString("EncryptionKey"),
                    SigningKey = bundle.GetByteArray("SigningKey")
                };

                CurrentUser.Current = currentUser;
            }
        }

        private void StartLightWeightWebServer()
        {
            // The handler is attached before Start, so a listening event raised during Start is
            // not missed.
            _webServer.ListeningStarted += WebServerListeningStarted;
            _webServer.Start();
        }

        private void WebServerListeningStarted(object sender, EventArgs e)
        {
            // Attached before any load, so the first page load on either branch below reaches
            // FirstPageLoaded.
            _webView.PageLoaded += FirstPageLoaded;

            if (ScreensUrls.IsInterviewUrl(_initialUrl))
            {
                _log.Debug("This is an interview url. Will wait for service running. Url: " + _initialUrl);
                // Interview pages need the interview service, so the wait runs on a task instead
                // of on the thread raising this event. An exception from that task is only logged,
                // through the continuation that runs when the task fails.
                Task.Factory.StartNew(ContinueOrRestartInterview)
                    .ContinueWith(LogFaultOnContinueOrRestartInterview, TaskContinuationOptions.OnlyOnFaulted);
            }
            else
            {
                _webView.LoadUrl(_initialUrl);
            }

            // Detached so that a later listening event does not load the initial page again.
            _webServer.ListeningStarted -= WebServerListeningStarted;
        }

        private void LogFaultOnContinueOrRestartInterview(Task previousTask)
        {
            _log.Error("Exception while continuing or restarting interview: {0}", previousTask.Exception);
        }

        private void ContinueOrRestartInterview()
        {
            // When WaitForRunning returns true, the interview is restarted at its start URL. When
            // it returns false, the saved interview URL is loaded unchanged.
            if (_interviewServiceManager.WaitForRunning())
            {
                var interviewStartUrl = BuildInterviewStartUrl( _initialUrl );
                _log.Debug("Restarting interview on url: {0}", interviewStartUrl);
                _webView.LoadUrl(interviewStartUrl);
            }
            else
            {
                _log.Debug("Continuing interview on url: {0}", _initialUrl);
                _webView.LoadUrl(_initialUrl);
            }
        }

        private string BuildInterviewStartUrl(string url)
        {
            var interviewStartUrl = String.Format(CultureInfo.InvariantCulture,
                    "{0}/{1}/{2}/start", _initialUrl.Substring(0, url.LastIndexOf("/", StringComparison.Ordinal)), CurrentUser.Current.InterviewerId, CurrentUser.Current.DomainId);

            return interviewStartUrl;
        }

        private void FirstPageLoaded(object sender, UrlEventArgs e)
        {
            // Detached first so that only the very first page load is inspected.
            _webView.PageLoaded -= FirstPageLoaded;

            _log.Debug("Content Height is: {0}", _webView.ContentHeight);
            // A content height of zero is taken as a failed first load.
            if (_webView.ContentHeight > 0)
            {
                _webView.Visibility = ViewStates.Visible;
            }
            else
            {
                FixForOldAndroidDevices();
            }
        }

        private void FixForOldAndroidDevices()
        {
            _log.Debug("The initial page load failed. Must be a 2.3 device. Will try reloading a couple of times. And then make the webview visible.");
            // Reloads three times at two-second intervals, about six seconds in all, and then
            // shows the web view whether or not any reload worked.
            Task.Factory.StartNew(() =>
                {
                    // try again a couple of times in order to have the interview working on android 2.3 devices.
                    for (var i = 0; i < 3; i++)
                    {
                        Java.Lang.Thread.Sleep(2000);
                        _webView.LoadUrl(_initialUrl);
                    }

                    _webView.Visibility = ViewStates.Visible;
                });
        }

        [SuppressMessage("Microsoft.Reliability","CA2000:Dispose objects before losing scope")]
        private void InitializeWebView()
        {
            _webView = _webViewFactory.Create();
            InitializeDeviceOptimization();
            // The default user agent is read here, before OnResume replaces UserAgentString with
            // the application locale.
            _applicationSettings.DefaultUserAgent = _webView.UserAgentString;

            _log.Verbose("On Create: clear cache");
            _webView.ClearWebViewCache();

            // Exposes the device property getters to page scripts under the name
            // NfieldDeviceProperties. The user agent handed over is the unmodified default one.
            _webView.AddJavaScriptInterface(
                new DevicePropertiesObject(_activity.ActivityContext.Resources, _webView.UserAgentString),
                "NfieldDeviceProperties");

            _activity.SetContentView(_webView);
            _reloadUiHandler.Initialize(_webView);
            _reloadUiHandler.Reload += OnWebViewReload;
            // Every page load, not only the first, hides the reload button.
            _webView.PageLoaded += OnPageLoaded;
        }

        private void OnPageLoaded(object sender, UrlEventArgs e)
        {
            _reloadUiHandler.HideReloadButton();
        }

        private void InitializeDeviceOptimization()
        {
            _webView.SetDeviceSpeedup(_applicationSettings.SpeedupDevice);
        }

        public void OnPause()
        {
            _log.Debug("Stopping polling..");

            // Polling is stopped by running script in the page through a javascript: URL.
            _webView.LoadUrl("javascript:NFIELD.PLUGINS.commandPlugin.stopPolling();");
        }

        public void OnResume()
        {
            // Every resume without a synchronization URI shows this dialog again.
            if (_applicationSettings.SynchronizationUri == null)
            {
                _dialogPlugin.ShowNoSyncUrlDialog();
            }
            
            var applicationLocale = _applicationSettings.CurrentApplicationLocale;
            // Only the exact, case-sensitive value "in_ID" is rewritten to "id-ID"; any other
            // locale string is used unchanged.
            if (applicationLocale.Equals("in_ID", StringComparison.Ordinal))
            {
                applicationLocale = "id-ID";
            }
            
            _webView.UserAgentString = applicationLocale;
            
            // Polling is restarted only when a page has already been loaded.
            if (!String.IsNullOrEmpty(_webView.Url))
            {
                _log.Debug("Restarting polling..");
                _webView.LoadUrl("javascript:NFIELD.PLUGINS.commandPlugin.restartPolling();");
            }
        }

        public void OnDestroy()
        {
            // Teardown order: media is released, polling is stopped, the web server is disposed,
            // the service is unbound before it is stopped, and then the handlers are detached.
            ReleaseMediaObjects();
            _log.Debug("Stopping polling..");
            _webView.LoadUrl("javascript:NFIELD.PLUGINS.commandPlugin.stopPolling();");
            _webServer.Dispose();
            _interviewServiceManager.UnbindService();
            _interviewServiceManager.StopService();
            DetachEventSubscriptions();
        }

        /// <summary>
        /// Detach event subscriptions that might survive client reboot. If failing to do so, a client reboot will leave the pointer to previous client UI instance thus preventing garbage collection and ending up with the device going to low power state.
        /// </summary>
        private void DetachEventSubscriptions()
        {
            // Detaches the constructor subscriptions and the reload subscription.
            _applicationSettings.DeviceSpeedupChanged -= OnDeviceSpeedupChanged;
            _applicationSettings.InterviewAutomatedStoringSettingChanged -= OnInterviewAutomatedStoringSettingChanged;
            _applicationSettingsUi.SynchronizationUrlChanged -= SynchronizationUrlChanged;
            _reloadUiHandler.Reload -= OnWebViewReload;
        }

        private void ReleaseMediaObjects()
        {
            _audioRecorder.Release();
            _audioPlayer.Release();
        }

        public void OnSaveInstanceState(Android.IBundle bundle)
        {
            Ensure.ArgumentNotNull(bundle, "bundle");

            // Before any page has loaded the URL is empty, so the initial URL is saved instead.
            var currentPage = string.IsNullOrEmpty(_webView.Url) ? _initialUrl : _webView.Url;
            // Each key written here must match the key that RestoreState or RestoreSignInData
            // reads.
            bundle.PutString("CurrentPage", currentPage);
            bundle.PutString("SpeedupDevice", _applicationSettings.SpeedupDevice.ToString());
            bundle.PutBoolean("InterviewAutomatedStoringEnabled", _applicationSettings.InterviewAutomatedStoringEnabled);
            // Written only when present; RestoreState treats the missing key as no parameters.
            if (_contextProvider.CurrentPageParameters != null)
            {
                bundle.PutString("CurrentPageParameters", _jsonConverter.SerializeObject(_contextProvider.CurrentPageParameters));
            }

            SaveSignInState(bundle);
        }

        private static void SaveSignInState(Android.IBundle bundle)
        {
            // A user counts as signed in only with a non-empty password. IsSignedIn is always
            // written, so a restore can tell the two cases apart.
            var isLoggedIn = CurrentUser.Current != null
                             && !string.IsNullOrEmpty(CurrentUser.Current.Password);

            bundle.PutBoolean("IsSignedIn", isLoggedIn);

            if (!isLoggedIn)
            {
                return;
            }

            bundle.PutString("DomainId", CurrentUser.Current.DomainId);
            bundle.PutString("DomainName", CurrentUser.Current.DomainName);
            bundle.PutString("InterviewerId", CurrentUser.Current.InterviewerId);
            bundle.PutString("UserName", CurrentUser.Current.UserName);
            bundle.PutString("Password", CurrentUser.Current.Password);
            bundle.PutString("EncryptionKey", CurrentUser.Current.EncryptionKey);
            bundle.PutByteArray("SigningKey", CurrentUser.Current.SigningKey);
        }

        public void OnHardwareBackButtonPressed()
        {
            _log.Verbose("Hardware back button pressed.");

            // Nothing has loaded yet, so there is no page to go back from.
            if (_webView.Url == null)
            {
                return;
            }
            
            // The command receives the current page as JSON of the form {"url": current URL}.
            var parameters = new { url = _webView.Url };
            _commandProcessor.ProcessCommand(typeof(BackButtonCommand), _jsonConverter.SerializeObject(parameters));
            _reloadUiHandler.ManageReloadButtonVisibility();
        }

        private void OnDeviceSpeedupChanged(object sender, DeviceSpeedupEventArgs e)
        {
            _webView.SetDeviceSpeedup(e.Speedup);
        }

        private void OnInterviewAutomatedStoringSettingChanged(object sender, InterviewAutomatedStoringSettingEventArgs e)
        {
            // Only turning automated storing off does anything here: it clears the stored
            // interview data. Turning it on changes nothing.
            if (!e.InterviewAutomatedStoringEnabled)
            {
                _commandProcessor.ProcessCommand(typeof(ClearStoredInterviewDataCommand));
            }
        }
    }
}
