/*
 * Gathers the string keys the client uses to look up localized text, as public constants so every
 * caller shares one spelling. Each value is a dotted path whose first segment groups it: dialogs,
 * messages, buttons, pages, settings or service. The constants hold keys, not display text, so
 * changing a value changes which entry is looked up rather than what is shown.
 */
using Nfield.Capi.Client.Core.Localization;

namespace Nfield.Capi.Client.Core.Localization
{
    /// <summary>
    /// Each value is const, so it is copied into every assembly that reads it at compile time.
    /// After changing a value, all dependent projects must be rebuilt before they see the new key.
    /// </summary>
    public static class LocalizableStringKeys
    {
        // Dialogs / Messages
        public const string GpsDisabledMessage = "dialogs.gps-disabled";
        public const string LocationAccessDisabledMessage = "dialogs.location-access-disabled";
        public const string SyncMessageSyncing = "pages.sync.syncing";

        public const string SignInWrongCredentials = "messages.sign-in.wrong-credentials";
        public const string NoPdfViewerOnDevice = "messages.no-pdf-viewer-on-device";
        public const string NoImageViewerOnDevice = "messages.no-image-viewer-on-device";
        public const string ServerError = "messages.server-error";
        public const string TimeoutError = "messages.timeout-error";
        public const string CertificateError = "messages.certificate-error";
        public const string UnknownHostError  = "messages.unknownhost-error";

        public const string SyncUnassignedFromSurvey = "dialogs.sync-unassigned-from-survey";
        public const string SyncUnassignedFromSamplingPoint = "dialogs.sync-unassigned-from-samplingpoint";

        /// <summary>
        /// Button captions are shared across dialogs, so one key such as buttons.ok serves every
        /// dialog that shows that button.
        /// </summary>
        public const string YesButtonText = "buttons.yes";
        public const string OkButtonText = "buttons.ok";
        public const string NoButtonText = "buttons.no";
        public const string CancelButtonText = "buttons.cancel";
        public const string ContinueButtonText = "buttons.continue";
        public const string RetryOnServerButtonText = "buttons.retry-on-server";

        public const string SignInVersionError = "messages.sign-in.version-error";
        public const string DomainInactiveError = "messages.domain-inactive";
        public const string AutoSyncMessage = "dialogs.auto-sync-message";
        public const string PartialSyncButtonText = "buttons.partial-sync";
        public const string SurveySyncButtonText = "buttons.survey-sync";

        public const string ApplicationExitDialogText = "dialogs.application-exit";
        public const string ApplicationRebootDialogText = "dialogs.application-reboot";
        public const string InterviewExitDialogText = "dialogs.interview-exit";

        public const string StartingTestInterviewMessage = "dialogs.starting-test-interview";

        public const string SurveyListCompletesAndTarget = "pages.survey-list.completes-and-target";

        public const string NotEnoughStorageSpace = "messages.not-enough-storage-on-device";

        // Settings
        public const string DeviceIdDefaultSummary = "settings.device-id.summary";
        /// <summary>
        /// Title and summary keys for the device id setting; both sit under settings.device-id.
        /// </summary>
        public const string DeviceIdDefaultTitle = "settings.device-id.title";

        // Permissions
        public const string PermissionsDialogTitle = "dialogs.permissions-title";
        public const string PermissionsDialogRequiredAlert = "dialogs.permissions-required-alert";
        public const string PermissionsDialogRequiredSettings = "dialogs.permissions-required-settings";
        public const string PermissionsButtonAppSettings = "buttons.app-settings";
        public const string PermissionsButtonCloseApp = "buttons.close-app";

        // Notifications
        public const string ServiceTitle = "service.title";
        public const string ServiceSummary = "service.summary";

        public const string MediaErrorTitle = "dialogs.media-error-title";
        public const string MediaPlayGenericError = "dialogs.media-play-error";
        public const string MediaCaptureGenericError = "dialogs.media-capture-error";

        /// <summary>
        /// This class is internal, so NoApiUrl is visible only inside this assembly and is reached
        /// as LocalizableStringKeys.Dialogs.NoApiUrl. Its value still uses the same dialogs prefix
        /// as the public keys above.
        /// </summary>
        internal static class Dialogs
        {
            // Dialogs
            public const string NoApiUrl = "dialogs.no-api-url";

        }
    }
}
