/*
 * Shows modal dialogs and toasts through the injected environment functions and acts on the button
 * the user picks: it quits the app, saves a setting, opens the Android app settings screen,
 * navigates to Settings or restarts the app. Dialogs whose result a caller needs are awaited.
 * ShowExit and ShowAppNeedsToReboot start the dialog and react in a thread-pool continuation.
 * Every toast also records its text in static state that LastToastText reads once and then clears.
 */
using System;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Business.Actions;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.Views;
using Android.App;
using Android.Content;
using Android.Net;

namespace Nfield.Capi.Client.Maui.UI
{
	[Binding(typeof(IDialogs), Behavior = BindingBehavior.Transient)]
	[Binding(typeof(INotifications), Behavior = BindingBehavior.Transient)]
	public class Dialogs : IDialogs, INotifications
	{
		private readonly IEnvironmentFuncs _environmentFuncs;
		private readonly ISettingsManager _settingsManager;
		private readonly IQuitApplicationForReboot _quitApplicationForReboot;
		/// <summary>
		/// This is static, so every transient instance shares the most recent toast text.
		/// </summary>
		private static string _lastToastText = string.Empty;
		private readonly int ToastFontSize;
		private IMainNavigationPage _rootPage;

		public Dialogs(IEnvironmentFuncs environmentFuncs, IQuitApplicationForReboot quitApplicationForReboot, ISettingsManager settingsManager)
		{
			Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");
			Ensure.ArgumentNotNull(quitApplicationForReboot, "quitApplicationForReboot");

			_environmentFuncs = environmentFuncs;
			_quitApplicationForReboot = quitApplicationForReboot;
			_settingsManager = settingsManager;
			// The lookup uses only a resource stored as a short. Any other type, such as a double
			// 18.0, gives null from the cast and falls back to 16.
			if (Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue(nameof(ToastFontSize), out var fontSizeObject))
			{
                ToastFontSize = (fontSizeObject as short?).GetValueOrDefault(16);
            }
            else
            {
                ToastFontSize = 16;
            }
		}

		/// <summary>
		/// Returns the explicitly assigned page if there is one. Otherwise it returns the current
		/// main page, which is null when that page is not a MainNavigationPage.
		/// </summary>
		internal IMainNavigationPage RootPage { get => _rootPage ?? Microsoft.Maui.Controls.Application.Current.MainPage as MainNavigationPage; set => _rootPage = value; }

		public async Task ShowNetworkServerRequired()
		{
			await _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(StringResources.dialogs_server_url_title,
				StringResources.dialogs_server_url_alert, StringResources.dialogs_buttons_ok).ConfigureAwait(true);

			// The Settings page is pushed only after the user dismisses the alert, so the server
			// URL can be entered there.
			await RootPage.PushAsync(NavigationItemId.Settings, false).ConfigureAwait(true);
		}

		public async Task ShowPermissionsRequired()
		{
			await _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(StringResources.dialogs_permissions_title,
				StringResources.dialogs_permissions_required_alert, StringResources.dialogs_buttons_continue).ConfigureAwait(true);
		}

		public async Task ShowChinaPermissionsRequired()
		{
			var result = await _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(StringResources.china_dialogs_recording_permission_title,
				StringResources.china_dialogs_recording_permission_description, StringResources.china_dialogs_buttons_agree,
				StringResources.china_dialogs_buttons_decline).ConfigureAwait(true);

			// A false result means the decline button was pressed, and declining quits the app.
			if (!result)
			{
				_environmentFuncs.QuitApplication();
			}
		}

		public async Task ShowChinaPrivacyPolicy()
        {
            var result = await _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(StringResources.china_dialogs_privacy_policy_title,
                StringResources.china_dialogs_privacy_policy_description, StringResources.china_dialogs_buttons_agree,
                StringResources.china_dialogs_buttons_decline, true).ConfigureAwait(true);

            if (result)
            {
                // The acceptance is persisted only on agreement, and declining quits instead.
                _settingsManager.SetBool(SettingKey.PrivacyPolicyAccepted, true);
            }
            else
            {
                _environmentFuncs.QuitApplication();
            }
        }

        [SupportedOSPlatform("android21.0")]
        public async Task ShowPermissionsGoSettings()
		{
			var result = await _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(StringResources.dialogs_permissions_title,
				StringResources.dialogs_permissions_required_settings, StringResources.dialogs_buttons_app_settings,
				StringResources.dialogs_buttons_close_app).ConfigureAwait(true);

			if (result)
			{
				using Intent intent = new(Android.Provider.Settings.ActionApplicationDetailsSettings);
				// NewTask is required because the activity is started from the application context
				// and not from an activity.
				intent.AddFlags(ActivityFlags.NewTask);
				// Builds a "package:<name>" URI so the details screen opens for this app.
				intent.SetData(Android.Net.Uri.FromParts("package", Android.App.Application.Context.PackageName, string.Empty));
				Android.App.Application.Context.StartActivity(intent);
			}
			else
			{
				_environmentFuncs.QuitApplication();
			}
		}

		public async Task<bool> ShowRetrySignInOnServer()
		{
			var result = await _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(StringResources.dialogs_signin_wrong_credentials_title,
				StringResources.dialogs_signin_wrong_credentials_description, StringResources.dialogs_buttons_ok,
				StringResources.dialogs_buttons_cancel).ConfigureAwait(true);

			return result;
		}

		public async Task<bool> ShowOngoingInterview()
		{
			var result = await _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(StringResources.dialogs_ongoing_interview_title,
				StringResources.dialogs_ongoing_interview_description, StringResources.dialogs_buttons_ok,
				StringResources.dialogs_buttons_cancel).ConfigureAwait(true);

			return result;
		}

		public void ShowExit()
		{
			// The call is fire-and-forget. The continuation runs on the thread pool, so
			// QuitApplication is called off the UI thread when OK is chosen.
			_ = _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(StringResources.dialogs_exit_description,
				null, StringResources.dialogs_buttons_ok,
				StringResources.dialogs_buttons_cancel).ContinueWith(task =>
			   {
				   if (task.Result)
				   {
					   _environmentFuncs.QuitApplication();
				   }
			   }, TaskScheduler.Default);
		}


		public void ShowAppNeedsToReboot()
		{
			_ = _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(StringResources.dialogs_warning,
				StringResources.dialogs_app_needs_reboot,
				StringResources.dialogs_buttons_ok).ContinueWith(task =>
				{
					// The restart runs whichever way the dialog closes, because the result is not
					// inspected.
					_quitApplicationForReboot.Execute();
				}, TaskScheduler.Default);
		}

		public async Task ShowOkDialogWithText(string caption, string text)
		{
			await _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(caption, text, StringResources.dialogs_buttons_ok).ConfigureAwait(true);
		}

		/// <summary>
		/// Reading this consumes the value: a second read returns empty until another toast is
		/// shown.
		/// </summary>
		public static string LastToastText
		{
			get
			{
				var text = _lastToastText;
				_lastToastText = string.Empty;
				return text;
			}
			private set => _lastToastText = value;
		}

		public void ShowToast(string message)
		{
			ShowToast(message, ToastDuration.Long);
		}

		public void ShowToast(string message, ToastDuration toastDuration)
		{
			LastToastText = message;
			// Blocks the calling thread until the toast's Show task finishes.
			Toast.Make(message, toastDuration, ToastFontSize).Show().Wait();
		}

		public async Task ShowToastAsync(string message, ToastDuration toastDuration)
		{
			LastToastText = message;
			var toast = Toast.Make(message, toastDuration, ToastFontSize);
			await toast.Show();
		}
	}
}
