/*
 * Exposes the app's settings from Android's default shared preferences and is registered as the
 * shared IApplicationSettings binding. Most properties read the preferences on every access. Their
 * setters log the new value, then write and commit it at once. SpeedupDevice and
 * InterviewAutomatedStoringEnabled instead keep an in-memory override that wins over the stored
 * preference once set, and raise an event on each set. SynchronizationUri turns the stored server
 * choice into an absolute HTTP or HTTPS base ending in "Api/". IsAppUpgraded compares the
 * package's last update time with a stored copy and records the new time.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Android.App;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Core.UI;
using static Android.Preferences.PreferenceManager;

namespace Nfield.Capi.Client.Core
{
    [Binding(typeof(IApplicationSettings), Behavior = BindingBehavior.Shared)]
    public class AndroidApplicationSettings : IApplicationSettings
    {
        /// <summary>
        /// Preference holding the chosen server: either a URL itself or UrlOther, in which case the
        /// URL is read from UrlSettingKey.
        /// </summary>
        public const string UrlSelectKey = "api_url";
        public const string UrlSettingKey = "api_edit_url";
        public const string AppVersionSettingKey = "app_version";
        public const string DeviceIdSettingKey = "edit_device_id";
        /// <summary>
        /// Selection value meaning the URL was entered by hand and lives under UrlSettingKey.
        /// </summary>
        public const string UrlOther = "Other";
        /// <summary>
        /// Holds the package's LastUpdateTime from the previous check so IsAppUpgraded can see when
        /// it changes.
        /// </summary>
        public const string StoredLastAppUpdateTimePreferenceName = "stored_last_app_update_time";


        public const string UrlBeta = "https://interviews.beta.example/";

        public const string CopyAddressKey = "copy_address";
        public const string SyncDatabaseKey = "sync_db";
        public const string DeviceSpeedupKey = "speedup_device_rendering";
        public const string InterviewAutomatedStoringKey = "enable_interview_automated_storing";
        public const string EnhancedSyncingKey = "sync_mode";

        private readonly IAndroidDeviceSettings _androidDeviceSettings;
        private readonly IBetaLegacyChecker _betaLegacyChecker;
        /// <summary>
        /// Both overrides stay null until their setter runs; while null, the getters fall back to
        /// the stored preference, which defaults to true.
        /// </summary>
        private bool? _speedUp;
        private bool? _interviewAutomatedStoringEnabled;

        public AndroidApplicationSettings(IAndroidDeviceSettings androidDeviceSettings, IBetaLegacyChecker betaLegacyChecker)
        {
            Ensure.ArgumentNotNull(androidDeviceSettings, nameof(androidDeviceSettings));
            Ensure.ArgumentNotNull(betaLegacyChecker, nameof(betaLegacyChecker));
            _androidDeviceSettings = androidDeviceSettings;
            _betaLegacyChecker = betaLegacyChecker;
        }

        [SuppressMessage("Microsoft.Usage", "CA2234:PassSystemUriObjectsInsteadOfStrings")]
        public Uri SynchronizationUri
        {
            get
            {
                // Preferences are fetched fresh on every read, so a change made in the settings
                // screen takes effect on the next access without a restart.
                var preferences = GetDefaultSharedPreferences(Application.Context);
                var urlSelection = preferences.GetString(UrlSelectKey, string.Empty);
                // A missing preference comes back as an empty string, so an unset custom URL also
                // leaves urlSelection empty.
                if (urlSelection == UrlOther)
                    urlSelection = preferences.GetString(UrlSettingKey, string.Empty);

                // Only beta builds with nothing stored get the beta server, and it is written back
                // under UrlSelectKey so later reads find it as a normal selection.
                if (_betaLegacyChecker.IsBeta && string.IsNullOrEmpty(urlSelection))
                {
                    urlSelection = UrlBeta;
                    preferences.Edit().PutString(UrlSelectKey, urlSelection).Commit();
                }

                Uri baseUri;
                if (Uri.TryCreate(urlSelection, UriKind.Absolute, out baseUri))
                {
                    if ((baseUri.Scheme == Uri.UriSchemeHttp || baseUri.Scheme == Uri.UriSchemeHttps)
                        && Uri.TryCreate(baseUri, "Api/", out baseUri))
                    {
                        return baseUri;
                    }
                }
                else if (!urlSelection.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                         && !urlSelection.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                         && Uri.TryCreate("https://" + urlSelection, UriKind.Absolute, out baseUri)
                         && Uri.TryCreate(baseUri, "Api/", out baseUri))
                {
                    return baseUri;
                }

                // Returned for an empty selection, for a scheme other than http or https, and for
                // text that starts with http(s):// but still fails to parse.
                return null;
            }
        }

        public string DefaultUserAgent { get; set; }

        public bool SpeedupDevice
        {
            get => _speedUp ?? GetDefaultSharedPreferences(Application.Context).GetBoolean(DeviceSpeedupKey, true);
            set
            {
                // Only the in-memory value changes and nothing is written to preferences, so the
                // override lasts as long as this shared instance.
                _speedUp = value;
                OnOptimizationChanged();
            }
        }

        public bool InterviewAutomatedStoringEnabled
        {
            get => _interviewAutomatedStoringEnabled ??
                   GetDefaultSharedPreferences(Application.Context).GetBoolean(InterviewAutomatedStoringKey, true);
            set
            {
                _interviewAutomatedStoringEnabled = value;
                OnInterviewAutomatedStoringChanged();
            }
        }

        public event EventHandler<InterviewAutomatedStoringSettingEventArgs> InterviewAutomatedStoringSettingChanged;
        public event EventHandler<DeviceSpeedupEventArgs> DeviceSpeedupChanged;

        private void OnInterviewAutomatedStoringChanged()
        {
            // Called right after the setter assigns the field, so the argument always equals the
            // value just set.
            InterviewAutomatedStoringSettingChanged?.Invoke(
                this, new InterviewAutomatedStoringSettingEventArgs(_interviewAutomatedStoringEnabled != null && _interviewAutomatedStoringEnabled.Value));
        }

        private void OnOptimizationChanged()
        {
            DeviceSpeedupChanged?.Invoke(
                this, new DeviceSpeedupEventArgs(_speedUp != null && _speedUp.Value));
        }

        public string EnhancedSyncing
        {
            // Stored as a string; empty when the preference was never set.
            get => GetDefaultSharedPreferences(Application.Context).GetString(EnhancedSyncingKey, string.Empty);
            set
            {
                AndroidLogger.Instance.Information("Setting 'Enhanced syncing' changed to {0}", value);
                GetDefaultSharedPreferences(Application.Context).Edit().PutString(EnhancedSyncingKey, value).Commit();
            }
        }

        /// <summary>
        /// Both read the package info on every access; VersionCode is the integer build number,
        /// VersionName the display string.
        /// </summary>
        public int VersionNumber => Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionCode;
        public string VersionName => Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;

        /// <summary>
        /// Falls back to an empty string when no device id has been stored.
        /// </summary>
        public string DeviceId => GetDefaultSharedPreferences(Application.Context).GetString(DeviceIdSettingKey, string.Empty).NullAsEmpty();

        /// <summary>
        /// This has a side effect: the first call after an install or update returns true and
        /// stores the new time, so a second call returns false. On a fresh install the stored value
        /// defaults to 0, so it reports true.
        /// </summary>
        public bool IsAppUpgraded()
        {
            var preferences = GetDefaultSharedPreferences(Application.Context);
            var currentUpdateTime = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).LastUpdateTime;
            var storedUpdateTime = preferences.GetLong(StoredLastAppUpdateTimePreferenceName, 0L);
            if (currentUpdateTime != storedUpdateTime)
            {
                var editor = preferences.Edit();
                editor.PutLong(StoredLastAppUpdateTimePreferenceName, currentUpdateTime);
                editor.Commit();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Delegates to the injected device settings instead of reading preferences.
        /// </summary>
        public string CurrentApplicationLocale => _androidDeviceSettings.CurrentAndroidDeviceLocale;

        public bool ShouldCopyAddress
        {
            // Defaults to false when the preference is absent; the setter logs and commits
            // synchronously.
            get => GetDefaultSharedPreferences(Application.Context).GetBoolean(CopyAddressKey, false);
            set
            {
                AndroidLogger.Instance.Information("Setting 'Copy addresses' changed to {0}", value);
                GetDefaultSharedPreferences(Application.Context).Edit().PutBoolean(CopyAddressKey, value).Commit();
            }
        }

        public bool ShouldUploadDatabaseOnSync
        {
            // Defaults to false when the preference is absent; the setter logs and commits
            // synchronously.
            get => GetDefaultSharedPreferences(Application.Context).GetBoolean(SyncDatabaseKey, false);
            set
            {
                AndroidLogger.Instance.Information("Setting 'Upload database' changed to {0}", value);
                GetDefaultSharedPreferences(Application.Context).Edit().PutBoolean(SyncDatabaseKey, value).Commit();
            }
        }
    }
}
