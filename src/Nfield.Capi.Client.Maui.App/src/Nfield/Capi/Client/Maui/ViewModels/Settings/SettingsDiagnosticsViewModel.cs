/*
 * Holds the view model for the diagnostics settings tab. The constructor reads stored values from
 * the settings manager into five setting objects: database sync, logging level, device id, device
 * sign-in and sign-in domain. Those objects back the bindable properties. The internal Set methods
 * are called from view events. Each one checks a guard, writes the new value back through the
 * settings manager, and for logging also updates the live minimum level. SetIsSupervisor later
 * changes which device settings are editable.
 */
namespace Nfield.Capi.Client.Maui.ViewModels.Settings
{
    using System;
    using Microsoft.Maui.Controls;
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.FormsInterfaces;
    using Nfield.Capi.Client.Core.Logging;
    using Nfield.Capi.Client.Maui.Models.Settings;
    using Nfield.Capi.Client.Maui.UI;
    using TordeRia;
    using Serilog;
    using Serilog.Events;

    /// <summary>
    /// Each setting object is built with this view model and its property name, so the options and
    /// settings are tied to their owning property.
    /// </summary>
    public class SettingsDiagnosticsViewModel : BaseViewModel
    {
        private readonly ILogger _logger;
        private readonly IUiUtilities _uiUtilities;
        private readonly ISettingsManager _settingsManager;
        private readonly ILoggingLevelProvider _loggingLevelProvider;
        private SettingInput _deviceIdSetting;
        private SettingInput _deviceSignInDomainSetting;
        private SettingBool _deviceSignInSetting;
        private SettingBool _syncDBSetting;
        private SettingSelector _loggingLevelSetting;
        private readonly ICurrentUser _currentUser;

        public SettingBool SyncDBSetting
        {
            set
            {
                _syncDBSetting = value;
                OnPropertyChanged();
            }

            get => _syncDBSetting;
        }

        public SettingSelector LoggingLevelSetting
        {
            set
            {
                _loggingLevelSetting = value;
                OnPropertyChanged();
            }

            get => _loggingLevelSetting;
        }

        public SettingInput DeviceIdSetting
        {
            set
            {
                _deviceIdSetting = value;
                OnPropertyChanged();
            }

            get => _deviceIdSetting;
        }

        /// <summary>
        /// The setter also raises change for DeviceSignInDomainSetting, so views bound to the
        /// domain re-read it whenever the sign-in setting object is replaced.
        /// </summary>
        public SettingBool DeviceSignInSetting
        {
            set
            {
                _deviceSignInSetting = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DeviceSignInDomainSetting));
            }

            get => _deviceSignInSetting;
        }

        public SettingInput DeviceSignInDomainSetting
        {
            set
            {
                _deviceSignInDomainSetting = value;
                OnPropertyChanged();
            }

            get => _deviceSignInDomainSetting;
        }

        public SettingsDiagnosticsViewModel(
            ILogger logger,
            ICommandFactory commandFactory,
            ISettingsManager settingsManager,
            ILoggingLevelProvider loggingLevelProvider,
            IUiUtilities uiUtilities,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(loggingLevelProvider, nameof(loggingLevelProvider));
            Ensure.ArgumentNotNull(uiUtilities, nameof(uiUtilities));
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _logger = logger;
            _settingsManager = settingsManager;
            _uiUtilities = uiUtilities;
            _currentUser = currentUser;
            _loggingLevelProvider = loggingLevelProvider;
            Title = App.Resources.StringResources.settings_tab_diagnostics;

            _syncDBSetting = new SettingBool(this, nameof(SyncDBSetting))
            {
                Key = SettingKey.SyncDb,
                Title = App.Resources.StringResources.settings_sync_db_title,
                Description = App.Resources.StringResources.settings_sync_db_description,
                Value = _settingsManager.GetBool(SettingKey.SyncDb),
                IsEnabled = true
            };

            // When no level has been stored yet, "information" is used both to pick the selected
            // option and as the fallback level.
            var currentLoggingLevel = _settingsManager.GetSetting(SettingKey.LoggingValue) ?? "information";

            // This must be assigned before the options are added, because
            // GetNewSettingSelectorOption copies _loggingLevelSetting.IsEnabled into each option.
            _loggingLevelSetting = new SettingSelector(
                this,
                nameof(LoggingLevelSetting))
            {
                Key = SettingKey.LoggingValue,
                Title = App.Resources.StringResources.settings_logging_level_title,
                IsEnabled = true
            };

            // Options are added in the order error, information, debug, and that is the order the
            // selector shows them in.
            _loggingLevelSetting.Options.Add(GetNewSettingSelectorOption(
                nameof(LoggingLevelSetting),
                App.Resources.StringResources.settings_logging_level_error_title,
                App.Resources.StringResources.settings_logging_level_error_description,
                "error",
                currentLoggingLevel));

            _loggingLevelSetting.Options.Add(GetNewSettingSelectorOption(
                nameof(LoggingLevelSetting),
                App.Resources.StringResources.settings_logging_level_information_title,
                App.Resources.StringResources.settings_logging_level_information_description,
                "information",
                currentLoggingLevel));

            _loggingLevelSetting.Options.Add(GetNewSettingSelectorOption(
                nameof(LoggingLevelSetting),
                App.Resources.StringResources.settings_logging_level_debug_title,
                App.Resources.StringResources.settings_logging_level_debug_description,
                "debug",
                currentLoggingLevel));

            // The device id starts editable only for a supervisor. SetIsSupervisor can change this
            // later.
            _deviceIdSetting = new SettingInput(this, nameof(DeviceIdSetting))
            {
                Key = SettingKey.EditDeviceId,
                Title = App.Resources.StringResources.settings_device_id_title,
                Description = App.Resources.StringResources.settings_device_id_description,
                Value = _settingsManager.GetSetting(SettingKey.EditDeviceId),
                IsEnabled = _currentUser.IsSupervisor
            };


            // The domain is never made editable here or in SetIsSupervisor. Its value only changes
            // through SetDeviceSignInSetting.
            _deviceSignInDomainSetting = new SettingInput(this, nameof(DeviceSignInDomainSetting))
            {
                Key = SettingKey.DeviceSignInDomain,
                Title = App.Resources.StringResources.settings_device_sign_in_domain,
                Description = App.Resources.StringResources.settings_device_sign_in_domain_description,
                Value = _settingsManager.GetSetting(SettingKey.DeviceSignInDomain),
                IsEnabled = false
            };

            // Sign-in starts disabled whatever the user's role, so it only becomes editable
            // through SetIsSupervisor(true).
            _deviceSignInSetting = new SettingBool(this, nameof(DeviceSignInSetting))
            {
                Key = SettingKey.IsDeviceSignIn,
                Title = App.Resources.StringResources.settings_set_device_sign_in,
                Description = App.Resources.StringResources.settings_set_device_sign_in_description,
                Value = _settingsManager.GetBool(SettingKey.IsDeviceSignIn),
                IsEnabled = false
            };
        }

        /// <summary>
        /// Expects TextChangedEventArgs; any other argument type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        internal void SetDeviceIdSetting(object textChanged)
        {
            if (!_deviceIdSetting.IsEnabled)
            {
                return;
            }

            _logger.Debug($"Running SetDeviceIdSetting params: {textChanged}");
            var textChangeArgs = (TextChangedEventArgs)textChanged;
            // A change is saved only when both the old and new text are non-null. For example, an
            // event whose OldTextValue is null changes nothing.
            if (textChangeArgs.OldTextValue != null && textChangeArgs.NewTextValue != null)
            {
                DeviceIdSetting.Value = textChangeArgs.NewTextValue;
                _settingsManager.SetSetting(_deviceIdSetting.Key, DeviceIdSetting.Value);
            }
        }

        /// <summary>
        /// Returns early unless the device id setting is enabled, which SetIsSupervisor sets
        /// together with the sign-in setting.
        /// </summary>
        internal void SetDeviceSignInSetting(object checkedChanged)
        {
            if (!_deviceIdSetting.IsEnabled)
            {
                return;
            }

            _logger.Debug($"Running SetDeviceIdSetting params: {checkedChanged}");
            _settingsManager.SetBool(DeviceSignInSetting.Key, DeviceSignInSetting.Value);
            // When sign-in is on, the domain is the current user's DomainName, or empty if that is
            // null. When sign-in is off, the domain is cleared. Either way the result is then
            // saved.
            DeviceSignInDomainSetting.Value = DeviceSignInSetting.Value ? _currentUser?.DomainName ?? string.Empty : string.Empty;
            _settingsManager.SetSetting(DeviceSignInDomainSetting.Key, DeviceSignInDomainSetting.Value);
        }

        /// <summary>
        /// Ignores null and any item that is not a SettingSelectorOption. For a valid option it
        /// saves the string, refreshes the list's selection and applies the level right away.
        /// </summary>
        internal void SetLoggingLevelSetting(object item)
        {
            if (item == null)
            {
                return;
            }

            _logger.Debug($"Running LoggingLevelSettingCommand params: {item}");
            if (item is SettingSelectorOption selected)
            {
                _settingsManager.SetSetting(_loggingLevelSetting.Key, selected.Value);
                _uiUtilities.RefreshSelectableListView(LoggingLevelSetting.Options, selected);
                // Parsing ignores case, so "debug", "error" and "information" map to
                // LogEventLevel.Debug, Error and Information. A stored string that does not parse
                // falls back to Information.
                if (Enum.TryParse(selected.Value, true, out LogEventLevel newLevel))
                {
                    _loggingLevelProvider.MinimumLoggingLevel = newLevel;
                }
                else
                {
                    _loggingLevelProvider.MinimumLoggingLevel = LogEventLevel.Information;
                }
            }
        }

        /// <summary>
        /// Does nothing for a null item or when sync is disabled.
        /// </summary>
        internal void SetSyncDBSetting(object item)
        {
            if (item == null)
            {
                return;
            }

            if (!_syncDBSetting.IsEnabled)
            {
                return;
            }

            _logger.Debug($"Running SetSyncDBSetting params: {item}");
            // By default the current value is toggled; a CheckedChangedEventArgs supplies the
            // exact value instead. For example, current true with a non-event item gives false,
            // which is saved.
            var value = !_syncDBSetting.Value;
            if (item is CheckedChangedEventArgs checkArgs)
            {
                value = checkArgs.Value;
            }

            _syncDBSetting.Value = value;
            _settingsManager.SetBool(_syncDBSetting.Key, _syncDBSetting.Value);

            // For event arguments, the same object is assigned back through the property setter so
            // that PropertyChanged is raised and bound views refresh.
            if (item is EventArgs)
            {
                SyncDBSetting = _syncDBSetting;
            }
        }

        /// <summary>
        /// Only the device id and sign-in settings follow the supervisor flag; the domain and sync
        /// settings keep their own state.
        /// </summary>
        public void SetIsSupervisor(bool isSupervisor)
        {
            DeviceIdSetting.IsEnabled = isSupervisor;
            DeviceSignInSetting.IsEnabled = isSupervisor;
        }

        /// <summary>
        /// The option is marked selected only if the stored level equals its value by ordinal
        /// comparison, which is case-sensitive. For example, a stored "Debug" would leave the
        /// "debug" option unselected.
        /// </summary>
        private SettingSelectorOption GetNewSettingSelectorOption(string settingName, string title, string description, string value, string loggingLevelSelected)
        {
            return new SettingSelectorOption(this, settingName)
            {
                Title = title,
                Description = description,
                Value = value,
                Selected = loggingLevelSelected.Equals(value, StringComparison.Ordinal),
                EditableValue = false,
                IsEnabled = _loggingLevelSetting.IsEnabled,
            };
        }
    }
}
