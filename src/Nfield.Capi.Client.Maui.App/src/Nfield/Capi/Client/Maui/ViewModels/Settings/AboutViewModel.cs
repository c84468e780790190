/*
 * Supplies the About screen's data. FillVersionAndDeviceInfo must be called to fill the bound
 * properties: the version name from device information, the device id setting, the privacy policy
 * link for the distribution, and a new-version notice when a newer release is known.
 * SwitchVersionInfo then flips AppVersion between the short version name and a longer text built
 * from the Version setting and the distribution. Each property setter raises change notification
 * so the view updates.
 */
using System;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.AppUpdates;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia;
using Serilog;
using SettingKey = Nfield.Capi.Client.Core.FormsInterfaces.SettingKey;

namespace Nfield.Capi.Client.Maui.ViewModels.Settings
{
    using Resources = Nfield.Capi.Client.Maui.App.Resources;
    public class AboutViewModel : BaseViewModel
    {
        private readonly ILogger _logger;
        private readonly IDeviceInformation _deviceInformation;
        private readonly ILatestAppVersionInfoGetter _latestAppVersionInfoGetter;

        private readonly ISettingsManager _settingsManager;

        private string _deviceId = string.Empty;

        public string DeviceId
        {
            get => _deviceId;
            set
            {
                _deviceId = value;
                OnPropertyChanged(nameof(DeviceId));
            }
        }

        private string _appVersion = string.Empty;

        public string AppVersion
        {
            get => _appVersion;
            set
            {
                _appVersion = value;
                OnPropertyChanged(nameof(AppVersion));
            }
        }

        private string _privacyPolicyUri = string.Empty;

        public string PrivacyPolicyUri
        {
            get => _privacyPolicyUri;
            set
            {
                _privacyPolicyUri = value;
                OnPropertyChanged(nameof(PrivacyPolicyUri));
            }
        }

        private string _newVersion = string.Empty;

        public string NewVersion
        {
            get => _newVersion;
            set
            {
                _newVersion = value;
                OnPropertyChanged(nameof(NewVersion));
            }
        }

        /// <summary>
        /// Picks between the two privacy policy links in FillVersionAndDeviceInfo and names the
        /// distribution shown by SwitchVersionInfo.
        /// </summary>
        public bool IsChina => App.App.Distribution == AppDistribution.China;

        public string AppName
        {
            get
            {
                // When Device.RuntimePlatform is null, a fixed name is returned instead of reading
                // AppInfo.Name.
                if (Device.RuntimePlatform == null) return "Nfield CAPI";
                return AppInfo.Name;
            }
        }

        /// <summary>
        /// The command factory and environment functions are checked for null but are not kept.
        /// </summary>
        public AboutViewModel(ILogger logger,
            ISettingsManager settingsManager,
            ICommandFactory commandFactory,
            IEnvironmentFuncs environmentFuncs,
            IDeviceInformation deviceInformation,
            ILatestAppVersionInfoGetter latestAppVersionInfoGetter)
        {
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(deviceInformation, nameof(deviceInformation));
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(environmentFuncs, nameof(environmentFuncs));
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(latestAppVersionInfoGetter, nameof(latestAppVersionInfoGetter));

            _logger = logger;
            _settingsManager = settingsManager;
            _deviceInformation = deviceInformation;
            _latestAppVersionInfoGetter = latestAppVersionInfoGetter;
        }

        public void FillVersionAndDeviceInfo()
        {
            _logger.Debug(nameof(FillVersionAndDeviceInfo));
            AppVersion = _deviceInformation.AppVersionName;
            DeviceId = _settingsManager.GetSetting(SettingKey.EditDeviceId);
            PrivacyPolicyUri = IsChina ? Resources.StringResources.china_about_privacy_policy_uri: Resources.StringResources.about_privacy_policy_uri;
            var lastVersionInfo = _latestAppVersionInfoGetter.GetAppLastVersion();
            var appDeviceInfo = _deviceInformation.EnvironmentInfo.AppVersion;
            // The notice is set only when the latest version is known and the running version
            // compares lower than it. Otherwise NewVersion keeps its previous value, which starts
            // as an empty string.
            if (lastVersionInfo.Version != null && appDeviceInfo < lastVersionInfo.Version)
            {
                // The notice is wrapped in CRLF pairs so that it sits on its own line below the
                // neighbouring text.
                NewVersion = $"\r\nNew version available: {_latestAppVersionInfoGetter.GetAppLastVersion().Version}\r\n";
            }

            // An empty or missing device id setting is replaced with a descriptive placeholder, so
            // the field never shows blank.
            if (string.IsNullOrEmpty(DeviceId))
            {
                DeviceId = Resources.StringResources.about_device_id_description;
            }
        }

        public void SwitchVersionInfo()
        {
            _logger.Debug(nameof(SwitchVersionInfo));
            // Works as a toggle. While AppVersion matches the plain version name, ignoring case,
            // it switches to the Version setting plus a distribution line. Any other value
            // switches back to the plain name, so a second call restores the first view.
            if (AppVersion.Equals(_deviceInformation.AppVersionName, StringComparison.OrdinalIgnoreCase))
            {
                var text = _settingsManager.GetSetting(SettingKey.Version);
                text += $"App Distribution: {App.App.Distribution}\n";
                AppVersion = text;
            }
            else
            {
                AppVersion = _deviceInformation.AppVersionName;
            }
        }
    }
}
