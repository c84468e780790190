/*
 * Drives the web view that hosts the web-based screens and the interview, and hands control back
 * to native pages. On its first appearance it loads the blank page. When that page finishes
 * loading and the current user holds a pending NavigationUrl, it loads the prepared URL, and any
 * other completed navigation clears that pending URL. Outgoing navigations to sign-in,
 * end-interview or survey-list URLs are cancelled in the web view and routed to the matching
 * native page instead. StopInterview loads the interview URL with a stop, pause or discard action.
 */
using Microsoft.Maui.Controls;
using Newtonsoft.Json.Linq;
using TordeRia;
using TordeRia.Json;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Providers;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Maui.App.Resources;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Nfield.Capi.Client.Maui.ViewModels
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
		private readonly ILocationManager _locationManager;

		private bool _saveAndSuspendAvailable;
		/// <summary>
		/// Starts true only when the current user has an AddressId at construction, which is the
		/// case when an address was selected before the interview.
		/// </summary>
		public bool SaveAndSuspendAvailable
		{
			get => _saveAndSuspendAvailable;
			set
			{
				_saveAndSuspendAvailable = value;
				OnPropertyChanged("SaveAndSuspendAvailable");
			}
		}

		/// <summary>
		/// Ensures the blank page is loaded only on the first Appearing, so that later
		/// reappearances do not reset the web view.
		/// </summary>
		internal bool _loadWebContext = true;

		public enum EndReason { Terminate, Suspend, Discard };

		public WebUIViewModel(
			ILogger logger,
			ISettingsManager settingsManager,
			IEnvironmentFuncs environmentFuncs,
			ICommandProcessor commandProcessor,
			IJsonConverter jsonConverter,
			INavigationProvider navigationProvider,
			ICurrentUser currentUser,
			ICurrentInterviewRepository currentInterviewRepository,
			ILocationManager locationManager
			)
		{
			Ensure.ArgumentNotNull(logger, "logger");
			Ensure.ArgumentNotNull(settingsManager, "settingsManager");
			Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");
			Ensure.ArgumentNotNull(commandProcessor, "commandProcessor");
			Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
			Ensure.ArgumentNotNull(navigationProvider, "navigationProvider");
			Ensure.ArgumentNotNull(currentUser, "currentUser");
			Ensure.ArgumentNotNull(currentInterviewRepository, "currentInterviewRepository");
			Ensure.ArgumentNotNull(locationManager, "locationManager");

			_logger = logger;
			_environmentFuncs = environmentFuncs;
			_commandProcessor = commandProcessor;
			_jsonConverter = jsonConverter;
			_navigationProvider = navigationProvider;
			_currentUser = currentUser;
			_saveAndSuspendAvailable = !string.IsNullOrEmpty(_currentUser.AddressId);
			_currentInterviewRepository = currentInterviewRepository;
			_locationManager = locationManager;
		}

		internal void Reload(WebView webView)
		{
			_environmentFuncs.ClearWebCache();
			ReloadPage(webView);
		}

		internal async Task Appearing(WebView webView)
		{
			if (_loadWebContext)
			{
				LoadPage(webView, ScreensUrls.BlankUrl);
				_loadWebContext = false;
			}

			// A missing interviewer id means the user has signed out, so the view returns to
			// native sign-in even if the web view is showing.
			if (string.IsNullOrEmpty(_currentUser.InterviewerId))
			{
				await RootPage.NavigateTo(Models.NavigationItemId.SignIn).ConfigureAwait(false);
				_logger.Debug("AppearingCommand - Signed out returning to SignInPage");
			}
		}

		internal void Navigated(WebView webView, string currentUrl)
		{
			UpdateNavigationBar(currentUrl);

			if (_currentUser.UserName != null)
			{
				// The blank page acts as a launch point. Loading it with a pending URL starts that
				// URL. The next completed navigation is no longer the blank page, so the else
				// branch clears the pending URL and parameters, and the launch happens only once.
				if (currentUrl.Equals(ScreensUrls.BlankUrl, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(_currentUser.NavigationUrl.Url))
				{
					_logger.Debug("NavigatedCommand - Navigation lanched From Native view");

					var url = _navigationProvider.PrepareAndGetNewUrl(_currentUser.NavigationUrl.Url,
						_currentUser.NavigationUrl.Params, _currentUser.SurveyId, _currentUser.NavigationUrl.IsRootPage);

					LoadPage(webView, url);
				}
				else
				{
					_currentUser.NavigationUrl.Params.RemoveAll();
					_currentUser.NavigationUrl.Url = null;
				}
			}
		}

		internal async Task Navigating(object navigationEventArgs)
		{
			if (navigationEventArgs is WebNavigatingEventArgs args)
			{
				// Native URLs are cancelled so the web view does not load them. NavigatingToNative
				// is called for every URL, but it does nothing for non-native ones.
				if (IsNativeUrl(args.Url))
				{
					args.Cancel = true;
				}
				await NavigatingToNative(args.Url).ConfigureAwait(false);
			}
		}

		private static bool IsNativeUrl(string url)
		{
			// These are substring matches, so any URL containing one of the three screen URLs
			// counts, whatever its query string.
			return url != null && (url.Contains(ScreensUrls.SignInUrl) || url.Contains(ScreensUrls.EndInterview) || url.Contains(ScreensUrls.SurveyListPage));
		}

		private async Task<bool> NavigatingToNative(string url)
		{
			if (url == null)
			{
				return false;
			}

			// The checks run in a fixed order, so a URL containing more than one screen URL goes
			// to the first that matches.
			if (url.Contains(ScreensUrls.SignInUrl))
			{
				await RootPage.NavigateTo(Models.NavigationItemId.SignIn).ConfigureAwait(false);
				_logger.Debug("NavigatingToNative - Navigating form WebUI to native SignIn");
				return true;
			}

			if (url.Contains(ScreensUrls.EndInterview))
			{
				await LoadEndInterviewPage(GetEndInterviewParamsFromURL(url)).ConfigureAwait(true);
				_logger.Debug("NavigatingToNative - Navigating form WebUI to end interview");
				return true;
			}

			if (url.Contains(ScreensUrls.SurveyListPage))
			{
				await RootPage.NavigateTo(Models.NavigationItemId.Root).ConfigureAwait(true);
				_logger.Debug("NavigatingToNative - Navigating form WebUI to native Root");
				return true;
			}

			return false;
		}

		public async Task StopInterview(WebView webView, EndReason reason)
		{
			_locationManager.StopLocationListener();
			string action = string.Empty;
			// Any other reason leaves the action empty, and GetInterviewUrl then trims the
			// trailing slash, giving the interview URL without an action segment.
			switch (reason)
			{
				case EndReason.Terminate:
					action = "stop";
					break;
				case EndReason.Suspend:
					action = "pause";
					break;
				case EndReason.Discard:
					action = "discard";
					break;
			}

			LoadPage(webView, GetInterviewUrl(_currentInterviewRepository, action));
		}

		/// <summary>
		/// Example: a URL ending in "?EndReason=2&amp;IsSuspended=true" gives (2, true). The URL
		/// must be absolute for new Uri. A missing key throws KeyNotFoundException, and a
		/// non-numeric or non-boolean value throws FormatException.
		/// </summary>
		internal static (int, bool) GetEndInterviewParamsFromURL(string url)
		{
			Uri myUri = new Uri(url);
			var urlParams = System.Web.HttpUtility.ParseQueryString(myUri.Query);
			var queryData = urlParams.AllKeys?.Select(k => new KeyValuePair<string, object>(k, urlParams[k])).ToDictionary(x => x.Key, x => x.Value);

			int reason = int.Parse((string)queryData["EndReason"]);
			bool isSuspended = bool.Parse((string)queryData["IsSuspended"]);

			return (reason, isSuspended);
		}

		private void LoadPage(WebView webView, string url)
		{
			_logger.Debug("Loading Page " + url);
			var source = new UrlWebViewSource { Url = url };
			webView.Source = source;
		}

		/// <summary>
		/// Assumes the current source is a UrlWebViewSource, as set by LoadPage, and reassigns the
		/// same URL.
		/// </summary>
		private void ReloadPage(WebView webView)
		{
			var source = (UrlWebViewSource)webView.Source;
			var currentUrl = source.Url;
			_logger.Debug("Reloading Page " + currentUrl);
			LoadPage(webView, currentUrl);
		}

		private async Task LoadEndInterviewPage((int reason, bool isSuspend) reasonSuspend)
		{
			// The ids come from the current interview repository, not from the URL. Only the end
			// reason and the suspend flag are taken from the query string.
			var endParams = new EndInterviewParameter
			{
				InterviewId = _currentInterviewRepository.InterviewId,
				SurveyId = _currentInterviewRepository.SurveyId,
				SamplingPointId = _currentInterviewRepository.SamplingPointId,
				AddressId = _currentInterviewRepository.AddressId,
				EndReason = reasonSuspend.reason,
				IsSuspended = reasonSuspend.isSuspend
			};

			await RootPage.NavigateTo(Models.NavigationItemId.EndInterview, endParams).ConfigureAwait(true);
			_logger.Debug("NavigatingToNative - Navigating form WebUI to end interview");
		}

		private void UpdateNavigationBar(string currentUrl)
		{
			// Sign-in needs an exact case-insensitive match. The remaining checks run in order,
			// the first match sets the title, and any unmatched URL gets the fieldwork title.
			if (currentUrl.Equals(ScreensUrls.SignInUrl, StringComparison.OrdinalIgnoreCase))
			{
				Title = StringResources.title_signin;
			}
			else if (ScreensUrls.IsSyncingUrl(currentUrl))
			{
				Title = StringResources.title_web_syncing;
			}
			else if (ScreensUrls.IsSurveyUrl(currentUrl))
			{
				Title = StringResources.title_web_survey;
			}
			else if (ScreensUrls.IsSamplingPointUrl(currentUrl))
			{
				Title = StringResources.title_web_sampling_point;
			}
			else if (ScreensUrls.IsAddressUrl(currentUrl))
			{
				Title = StringResources.title_web_address;
			}
			else if (ScreensUrls.IsAppointmentUrl(currentUrl))
			{
				Title = StringResources.title_web_appointment;
			}
			else
			{
				Title = StringResources.title_fieldwork;
			}
			_logger.Debug("NavigationBar title setted: " + Title);
		}


		private static string GetInterviewUrl(ICurrentInterviewRepository currentInterviewRepository, string action = null)
		{
			// Example: survey "S1", interview "I9" and action "pause" give "{interview
			// base}/S1/I9/pause". With a null action the format ends in "/I9/", and TrimEnd
			// removes the trailing slash.
			return string.Format(CultureInfo.InvariantCulture,
				"{0}/{1}/{2}/{3}", ScreensUrls.BuildUrl(ScreensUrls.InterviewUrl),
				currentInterviewRepository.SurveyId, currentInterviewRepository.InterviewId,
				action).TrimEnd('/');
		}
	}
}
