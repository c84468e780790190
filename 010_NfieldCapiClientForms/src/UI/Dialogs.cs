/*
 * Shows the app's modal dialogs, none of which closes when the user touches outside it, and acts
 * on the button the user picks. Every prompt goes through
 * IEnvironmentFuncs.ShowDialogNotCancelableByTouchingOutside, whose bool result is taken as true
 * for the first button. Depending on the dialog, that result is returned to the caller, or it
 * quits the app, opens the app's system settings, stores a setting or navigates to the settings
 * page. The class is registered as a single shared IDialogs instance.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Nfield.Capi.Client.Core.Business.Actions;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Forms.Models;
using Nfield.Capi.Client.Forms.Resources;
using Nfield.Capi.Client.Forms.Views;

using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.ExceptionHandling;
using TordeRia.UI.Shared;

using Plugin.Permissions;

using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.UI
{
    [Binding(typeof(IDialogs), BindingBehavior.Singleton)]
    public class Dialogs : IDialogs
    {
        private readonly IEnvironmentFuncs _environmentFuncs;

        private readonly ISettingsManager _settingsManager;

        private readonly IQuitApplicationForReboot _quitApplicationForReboot;

        /// <summary>
        /// An explicitly set root page; while null, RootPage falls back to the application's main
        /// page.
        /// </summary>
        private IMainNavigationPage _rootPage = null;

        public Dialogs(IEnvironmentFuncs environmentFuncs, IQuitApplicationForReboot quitApplicationForReboot, ISettingsManager settingsManager)
        {
            Ensure.ArgumentNotNull(environmentFuncs, nameof(environmentFuncs));
            Ensure.ArgumentNotNull(quitApplicationForReboot, nameof(quitApplicationForReboot));

            _environmentFuncs = environmentFuncs;
            _quitApplicationForReboot = quitApplicationForReboot;
            _settingsManager = settingsManager;
        }

        internal IMainNavigationPage RootPage
        {
            // The `as` cast gives null when the main page is not a MainNavigationPage, so callers
            // of RootPage then fail with a null reference.
            get => _rootPage ?? (Application.Current.MainPage as MainNavigationPage);
            set => _rootPage = value;
        }

        public async System.Threading.Tasks.Task ShowNetworkServerRequired()
        {
            // ConfigureAwait(true) resumes on the captured context, so the navigation that follows
            // runs on the UI thread.
            await _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(
                StringResources.dialogs_server_url_title,
                StringResources.dialogs_server_url_alert,
                StringResources.dialogs_buttons_ok).ConfigureAwait(true);

            // Navigates to the Settings page only after the dialog is dismissed, with false passed
            // as the second argument.
            await RootPage.PushAsync(NavigationItemId.Settings, false).ConfigureAwait(true);
        }

        public async System.Threading.Tasks.Task ShowPermissionsRequired()
        {
            await _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(
                StringResources.dialogs_permissions_title,
                StringResources.dialogs_permissions_required_alert,
                StringResources.dialogs_buttons_continue).ConfigureAwait(true);
        }

        public async System.Threading.Tasks.Task ShowChinaPermissionsRequired()
        {
            // Agreeing only closes the dialog; declining quits the app.
            var ok = await _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(
                StringResources.china_dialogs_recording_permission_title,
                StringResources.china_dialogs_recording_permission_description,
                StringResources.china_dialogs_buttons_agree,
                StringResources.china_dialogs_buttons_decline).ConfigureAwait(true);

            if (!ok)
            {
                _environmentFuncs.QuitApplication();
            }
        }

        public async System.Threading.Tasks.Task ShowChinaPrivacyPolicy()
        {
            // Agreeing records the prompt as accepted in settings; declining quits the app. The
            // extra true argument is passed through unchanged.
            var ok = await _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(
                StringResources.china_dialogs_privacy_policy_title,
                StringResources.china_dialogs_privacy_policy_description,
                StringResources.china_dialogs_buttons_agree,
                StringResources.china_dialogs_buttons_decline,
                true).ConfigureAwait(true);

            if (ok)
            {
                _settingsManager.SetBool(SettingKey.PrivacyPolicyAgredPrompted, true);
            }
            else
            {
                _environmentFuncs.QuitApplication();
            }
        }

        public async System.Threading.Tasks.Task ShowPermissionsGoSettings()
        {
            var ok = await _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(
                StringResources.dialogs_permissions_title,
                StringResources.dialogs_permissions_required_settings,
                StringResources.dialogs_buttons_app_settings,
                StringResources.dialogs_buttons_close_app).ConfigureAwait(true);

            if (ok)
            {
                // Opens this app's page in the system settings through Plugin.Permissions; the
                // other button quits the app.
                CrossPermissions.Current.OpenAppSettings();
            }
            else
            {
                _environmentFuncs.QuitApplication();
            }
        }

        public async System.Threading.Tasks.Task<bool> ShowRetrySignInOnServer()
        {
            // The user's choice is returned unchanged: true for OK, false for Cancel.
            return await _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(
                StringResources.dialogs_signin_wrong_credentials_title,
                StringResources.dialogs_signin_wrong_credentials_description,
                StringResources.dialogs_buttons_ok,
                StringResources.dialogs_buttons_cancel).ConfigureAwait(true);
        }

        public async System.Threading.Tasks.Task<bool> ShowOngoingInterview()
        {
            return await _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(
                StringResources.dialogs_ongoing_interview_title,
                StringResources.dialogs_ongoing_interview_description,
                StringResources.dialogs_buttons_ok,
                StringResources.dialogs_buttons_cancel).ConfigureAwait(true);
        }

        /// <summary>
        /// Returns at once without waiting for the user; the exit text is passed as the title and
        /// the message is null.
        /// </summary>
        public void ShowExit()
        {
            _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(
                StringResources.dialogs_exit_description,
                null,
                StringResources.dialogs_buttons_ok,
                StringResources.dialogs_buttons_cancel).ContinueWith(
                task =>
                {
                    // The continuation runs on the thread pool, and since
                    // TaskContinuationOptions.None also lets it run for a faulted dialog task,
                    // reading Result there would throw an AggregateException.
                    if (task.Result)
                    {
                        _environmentFuncs.QuitApplication();
                    }
                },
                cancellationToken: CancellationToken.None,
                continuationOptions: TaskContinuationOptions.None,
                scheduler: TaskScheduler.Default);
        }

        /// <summary>
        /// The dialog has a single OK button, so the continuation ignores the result and always
        /// runs the reboot action on the thread pool, even if the dialog task faulted.
        /// </summary>
        public void ShowAppNeedsToReboot()
        {
            _environmentFuncs.ShowDialogNotCancelableByTouchingOutside(
                StringResources.dialogs_warning,
                StringResources.dialogs_app_needs_reboot,
                StringResources.dialogs_buttons_ok).ContinueWith(
                    task => { _quitApplicationForReboot.Execute(); },
                    cancellationToken: CancellationToken.None,
                    continuationOptions: TaskContinuationOptions.None,
                    scheduler: TaskScheduler.Default);
        }
    }
}
