/*
 * Drives the WebView that hosts the web interviewing UI and passes control back and forth between
 * it and native pages. On first appearance it loads a blank page. When the blank page finishes
 * loading and the current user holds a pending NavigationUrl, that URL is prepared and loaded, and
 * the next navigation clears it. Outgoing navigations to sign-in, end-interview or survey-list
 * URLs are cancelled in the WebView and routed to native pages instead. The page title follows the
 * current URL, and StopInterview ends, pauses or discards the running interview by loading its
 * interview URL with a signal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Providers;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Forms.Helpers;
using Nfield.Capi.Client.Forms.Models;
using Nfield.Capi.Client.Forms.Resources;
using TordeRia;
using Serilog;
using Xamarin.Forms;
using Newtonsoft.Json;
using TordeRia.Json;

namespace Nfield.Capi.Client.Forms.ViewModels
{
    public class WebUIViewModel : BaseViewModel
    {
        private readonly ILogger _logger;
        private readonly IEnvironmentFuncs _environmentFuncs;
        private readonly ICommandProcessor _commandProcessor;
        private readonly IJsonConverter _jsonConverter;
        private readonly INavigationProvider _navigationProvider;
        private readonly ICurrentUser _currentUser;
        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        /// <summary>
        /// Computed once in the constructor from whether the current user has an address. The
        /// constructor writes the field directly, so no change notification is raised then.
        /// </summary>
        private bool _saveAndSuspendAvailable;

        public bool SaveAndSuspendAvailable
        {
            get { return _saveAndSuspendAvailable; }
            set
            {
                _saveAndSuspendAvailable = value;
                OnPropertyChanged(nameof(SaveAndSuspendAvailable));
            }
        }

        /// <summary>
        /// True until the first Appearing call loads the blank page. Later appearances keep the
        /// WebView's current content.
        /// </summary>
        internal bool _loadWebContext = true;

        public WebUIViewModel(ILogger logger, ISettingsManager settingsManager,
            IEnvironmentFuncs environmentFuncs, ICommandProcessor commandProcessor,
            IJsonConverter jsonConverter, INavigationProvider navigationProvider,
            ICurrentUser currentUser, ICurrentInterviewRepository currentInterviewRepository)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(environmentFuncs, nameof(environmentFuncs));
            Ensure.ArgumentNotNull(commandProcessor, nameof(commandProcessor));
            Ensure.ArgumentNotNull(jsonConverter, nameof(jsonConverter));
            Ensure.ArgumentNotNull(navigationProvider, nameof(navigationProvider));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
            Ensure.ArgumentNotNull(currentInterviewRepository, nameof(currentInterviewRepository));
            
            _logger = logger;
            _environmentFuncs = environmentFuncs;
            _commandProcessor = commandProcessor;
            _jsonConverter = jsonConverter;
            _navigationProvider = navigationProvider;
            _currentUser = currentUser;
            _saveAndSuspendAvailable = !string.IsNullOrEmpty(_currentUser.AddressId);
            _currentInterviewRepository = currentInterviewRepository;
        }

        internal void Reload(WebView webView)
        {
            // The web cache is cleared first, so the reload of the current source URL refetches
            // it.
            _environmentFuncs.ClearWebCache();
            ReloadPage(webView);
        }
        
        internal async Task Appearing(WebView webView)
        {
            if (_loadWebContext)
            {
                // Loading the blank page raises Navigated with BlankUrl, and that is where any
                // pending NavigationUrl is loaded.
                LoadPage(webView, ScreensUrls.BlankUrl);
                _loadWebContext = false;
            }

            // After the blank page is loaded, a missing interviewer id sends the user to the
            // native sign-in page.
            if (string.IsNullOrEmpty(_currentUser.InterviewerId))
            {
                await RootPage.NavigateTo(NavigationItemId.SignIn).ConfigureAwait(false);
                _logger.Debug("AppearingCommand - Signed out returning to SignInPage");
            }
        }

        internal void Navigated(WebView webView, string currentUrl)
        {
            UpdateNavigationBar(currentUrl);

            // Without a user name, only the title is updated.
            if (_currentUser.UserName == null) return;

            // The pending URL is used once. After it loads, Navigated fires again with that
            // non-blank URL, and the else branch clears the URL and its parameters.
            if (currentUrl.Equals(ScreensUrls.BlankUrl, StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrEmpty(_currentUser.NavigationUrl.Url))
            {
                _logger.Debug("NavigatedCommand - Navigation lanched From Native view");
                var newUrl = _navigationProvider.PrepareAndGetNewUrl(_currentUser.NavigationUrl.Url, _currentUser.NavigationUrl.Params, _currentUser.SurveyId,_currentUser.NavigationUrl.IsRootPage);
                LoadPage(webView, newUrl);
            }
            else
            {
                _currentUser.NavigationUrl.Params.RemoveAll();
                _currentUser.NavigationUrl.Url = null;
            }
        }

        internal async Task Navigating(object navigationEventArgs)
        {
            // The argument is cast directly, so anything other than WebNavigatingEventArgs or null
            // throws.
            var args = (WebNavigatingEventArgs)navigationEventArgs;
            if (args != default(WebNavigatingEventArgs))
            {
                // Cancelling stops the WebView from loading a URL that is handled by
                // a native page.
                if (IsNativeUrl(args.Url))
                {
                    args.Cancel = true;
                }
                // Called for every URL. For non-native URLs it returns false and does nothing.
                await NavigatingToNative(args.Url).ConfigureAwait(false);
            }
        }

        private static bool IsNativeUrl(string url)
        {
            // Uses substring matches on the same three URLs that NavigatingToNative handles. A
            // null URL is not native.
            return url != null
                && (url.Contains(ScreensUrls.SignInUrl)
                    || url.Contains(ScreensUrls.EndInterview)
                    || url.Contains(ScreensUrls.SurveyListPage));
        }

        private async Task<bool> NavigatingToNative(string url)
        {
            if (url == null)
            {
                return false;
            }
            
            // Checked in order, so a URL containing several markers goes to the first match:
            // sign-in, then end interview, then survey list.
            if (url.Contains(ScreensUrls.SignInUrl))
            {
                await RootPage.NavigateTo(NavigationItemId.SignIn).ConfigureAwait(false);
                _logger.Debug("NavigatingToNative - Navigating form WebUI to native SignIn");
                return true;
            }
            else if (url.Contains(ScreensUrls.EndInterview))
            {
                // The end-interview URL must carry EndReason and IsSuspended query values. The
                // parse below throws if either is missing or malformed.
                await LoadEndInterviewPage(GetEndInterviewParamsFromURL(url)).ConfigureAwait(true);
                _logger.Debug("NavigatingToNative - Navigating form WebUI to end interview");
                return true;
            }
            else if (url.Contains(ScreensUrls.SurveyListPage))
            {
                await RootPage.NavigateTo(NavigationItemId.Root).ConfigureAwait(true);
                _logger.Debug("NavigatingToNative - Navigating form WebUI to native Root");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each value maps to the signal text that StopInterview appends to the interview URL.
        /// </summary>
        public enum EndReason
        {
            Terminate,
            Suspend,
            Discard,
        }

        public async Task StopInterview(WebView webView, EndReason reason)
        {
            // A reason outside the three cases leaves the signal empty, and GetInterviewUrl then
            // trims the trailing slash.
            string macroSignal = string.Empty;
            switch (reason)
            {
                case EndReason.Terminate:
                    macroSignal = "stop";
                    break;
                case EndReason.Suspend:
                    macroSignal = "pause";
                    break;
                case EndReason.Discard:
                    macroSignal = "discard";
                    break;
            }

            LoadPage(webView, GetInterviewUrl(_currentInterviewRepository, macroSignal));
        }
        
        /// <summary>
        /// Example: "...?EndReason=2&amp;IsSuspended=true" yields (2, true). A missing key throws
        /// KeyNotFoundException, and a non-numeric or non-boolean value throws FormatException.
        /// </summary>
        internal static (int EndReason, bool IsSuspended) GetEndInterviewParamsFromURL(string url)
        {
            var urlData = new Uri(url);
            var urlParams = System.Web.HttpUtility.ParseQueryString(urlData.Query);
            var paramsDictionary = urlParams.AllKeys?.Select(k => new KeyValuePair<string, object>(k, urlParams[k])).ToDictionary(x => x.Key, x => x.Value);
            var endReason = int.Parse((string)paramsDictionary["EndReason"]);
            var isSuspended = bool.Parse((string)paramsDictionary["IsSuspended"]);
            return (endReason, isSuspended);

        }

        private void LoadPage(WebView webView, string url)
        {
            _logger.Debug($"Loading Page {url}");

            // Assigning a new source starts the navigation, which raises Navigating and then
            // Navigated.
            var source = new UrlWebViewSource { Url = url };
            webView.Source = source;
        }

        private void ReloadPage(WebView webView)
        {
            // Expects a UrlWebViewSource, which is what LoadPage assigns.
            var webSource = (UrlWebViewSource)webView.Source;
            _logger.Debug($"Reloading Page {webSource.Url}");

            LoadPage(webView, webSource.Url);
        }

        private async Task LoadEndInterviewPage((int EndReason, bool IsSuspended) reasonSuspend)
        {
            // Interview, survey, sampling point and address ids come from the current interview
            // repository. Only the end reason and suspension come from the URL.
            var endInterviewParameter = new EndInterviewParameter
            {
                InterviewId = _currentInterviewRepository.InterviewId,
                SurveyId = _currentInterviewRepository.SurveyId,
                SamplingPointId = _currentInterviewRepository.SamplingPointId,
                AddressId = _currentInterviewRepository.AddressId,
                EndReason = reasonSuspend.EndReason,
                IsSuspended = reasonSuspend.IsSuspended
            };

            await RootPage.NavigateTo(NavigationItemId.EndInterview, endInterviewParameter).ConfigureAwait(true);
            _logger.Debug("NavigatingToNative - Navigating form WebUI to end interview");
        }

        private void UpdateNavigationBar(string currentUrl)
        {
            // The first matching case sets the title. Sign-in needs a case-insensitive exact
            // match, the other pages are recognised by ScreensUrls predicates, and anything else
            // shows the fieldwork title.
            switch (currentUrl)
            {
                case string url when url.Equals(ScreensUrls.SignInUrl, StringComparison.OrdinalIgnoreCase):
                    Title = StringResources.title_signin;
                    break;
                case string url when ScreensUrls.IsSyncingUrl(url):
                    Title = StringResources.title_web_syncing;
                    break;
                case string url when ScreensUrls.IsSurveyUrl(url):
                    Title = StringResources.title_web_survey;
                    break;
                case string url when ScreensUrls.IsSamplingPointUrl(url):
                    Title = StringResources.title_web_sampling_point;
                    break;
                case string url when ScreensUrls.IsAddressUrl(url):
                    Title = StringResources.title_web_address;
                    break;
                case string url when ScreensUrls.IsAppointmentUrl(url):
                    Title = StringResources.title_web_appointment;
                    break;
                default:
                    Title = StringResources.title_fieldwork;
                    break;
            }

            _logger.Debug("NavigationBar title setted: " + Title);
        }

        private static string GetInterviewUrl(ICurrentInterviewRepository currentInterviewRepository, string action = null)
        {
            // Example: survey "S1", interview "I7" and action "pause" give "{base}/S1/I7/pause". A
            // null or empty action leaves a trailing slash that TrimEnd removes, giving
            // "{base}/S1/I7".
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}/{3}",
                ScreensUrls.BuildUrl(ScreensUrls.InterviewUrl),
                currentInterviewRepository.SurveyId, currentInterviewRepository.InterviewId, action).TrimEnd('/');
        }
    }
}
