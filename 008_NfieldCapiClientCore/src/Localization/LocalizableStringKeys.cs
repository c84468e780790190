/*
 * Keys for localized strings, grouped by prefix into settings, dialogs, pages, messages and
 * buttons. Unlike the name tables, values are dotted paths that do not match the field names, so a
 * key is found by its value, not its field. Being constants, they are copied into calling
 * assemblies at compile time.
 */
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Core.Localization
{
    public static class LocalizableStringKeys
    {
        /// <summary>
        /// Settings keys start with settings., and the sync-mode ones share settings.sync_mode.
        /// with underscores, where most other keys use hyphens.
        /// </summary>
        public const string SettingsApiTitle = "settings.api-url.title";
        public const string SettingsOtherLocation = "settings.other-location";
        public const string SettingsSyncModeTitle = "settings.sync_mode.title";
        public const string SettingsLowEnhancement = "settings.sync_mode.low_enhancement";
        public const string SettingsLowEnhancementDescription = "settings.sync_mode.low_description";
        public const string SettingsMediumEnhancement = "settings.sync_mode.medium_enhancement";
        public const string SettingsMediumEnhancementDescription = "settings.sync_mode.medium_description";
        public const string SettingsHighEnhancement = "settings.sync_mode.high_enhancement";
        public const string SettingsHighEnhancementDescription = "settings.sync_mode.high_description";

        /// <summary>
        /// Dialog keys appear in several groups below, all starting with dialogs.; the field name
        /// does not always say so, as GpsDisabledMessage shows.
        /// </summary>
        public const string GpsDisabledMessage = "dialogs.gps-disabled";
        public const string LocationAccessDisabledMessage = "dialogs.location-access-disabled";
        
        public const string SyncMessageSyncing = "pages.sync.syncing";

        public const string SignInWrongCredentials = "messages.sign-in.wrong-credentials";

        public const string NoPdfViewerOnDevice = "messages.no-pdf-viewer-on-device";
        public const string NoImageViewerOnDevice = "messages.no-image-viewer-on-device";

        public const string ServerError = "messages.server-error";
        public const string TimeoutError = "messages.timeout-error";
        public const string CertificateError = "messages.certificate-error";
        public const string UnknownHostError = "messages.unknownhost-error";

        public const string SyncUnassignedFromSurvey = "dialogs.sync-unassigned-from-survey";
        public const string SyncUnassignedFromSamplingPoint = "dialogs.sync-unassigned-from-samplingpoint";
        
        /// <summary>
        /// Button captions under buttons.; RetryOnServerButtonText matches
        /// SignInStatusCode.RetryOnServer by name, but nothing here links them.
        /// </summary>
        public const string YesButtonText = "buttons.yes";
        public const string OkButtonText = "buttons.ok";
        public const string NoButtonText = "buttons.no";
        public const string CancelButtonText = "buttons.cancel";
        public const string ContinueButtonText = "buttons.continue";
        public const string RetryOnServerButtonText = "buttons.retry-on-server";

        /// <summary>
        /// The attribute only silences a code-analysis naming rule for this field; it has no effect
        /// at run time.
        /// </summary>
        [SuppressMessage( "Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "InVersion",
            Justification = "FxCop incorrectly does not recognize that the In belongs to the SignIn" )]
        public const string SignInVersionError = "messages.sign-in.version-error";
        public const string DomainInactiveError = "messages.domain-inactive";
        public const string SignInFailedDialogTitle = "dialogs.signin-failed";
        public const string AutoSyncMessage = "dialogs.auto-sync-message";
        public const string PartialSyncButtonText = "buttons.partial-sync";
        public const string SurveySyncButtonText = "buttons.survey-sync";

        public const string ApplicationExitDialogText = "dialogs.application-exit";
        public const string InterviewExitDialogText = "dialogs.interview-exit";
        public const string StartingTestInterviewMessage = "dialogs.starting-test-interview";

        /// <summary>
        /// A page key under pages., like the syncing message above.
        /// </summary>
        public const string SurveyListCompletesAndTarget = "pages.survey-list.completes-and-target";

        public const string NotEnoughStorageSpace = "messages.not-enough-storage-on-device";

        /// <summary>
        /// Nested internal class, so Dialogs.NoApiUrl is visible only inside this assembly even
        /// though the outer class is public.
        /// </summary>
        internal static class Dialogs
        {
            public const string NoApiUrl = "dialogs.no-api-url";
        }

        /// <summary>
        /// The device id keys sit after the nested class; placement does not affect their values.
        /// </summary>
        public const string DeviceIdDefaultSummary = "settings.device-id.summary";
        public const string DeviceIdDefaultTitle = "settings.device-id.title";
    }
}
