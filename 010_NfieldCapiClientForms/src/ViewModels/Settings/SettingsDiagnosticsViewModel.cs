/*
 * Builds the diagnostics settings page and keeps it in step with persisted settings. The
 * constructor reads every current value from the settings manager into setting objects: a sync-DB
 * toggle, a logging-level selector with three options, a device id input, a device sign-in toggle
 * and its domain field. The view calls the internal Set… handlers, which write each change back
 * through the settings manager. A logging-level choice also changes the live minimum level on the
 * logging level provider. Which device fields are editable depends on the supervisor flag, first
 * from the current user and later from SetIsSupervisor.
 */
using System;
using Nfield.Capi.Client.Forms.Models;
using Nfield.Capi.Client.Forms.Models.Settings;
using Nfield.Capi.Client.Forms.UI;
using Serilog;
using TordeRia;
using Xamarin.Forms;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Forms.ViewModels.Settings
{
    /// <summary>
    /// View model behind the diagnostics tab, exposing one bindable setting object per option.
    /// </summary>
    public class SettingsDiagnosticsViewModel : BaseViewModel
    {
        private readonly ILogger _logger;
        private readonly IUiUtilities _uiUtilities;
        private readonly ISettingsManager _settingsManager;
        private readonly ILoggingLevelProvider _loggingLevelProvider;
        /// <summary>
        /// Backing fields for the bindable settings; the handlers below read and change these
        /// directly, mostly without going through the property setters.
        /// </summary>
        private SettingInput _deviceIdSetting;
        private SettingInput _deviceSignInDomainSetting;
        private SettingBool _deviceSignInSetting;
        private SettingBool _syncDBSetting;
        private SettingSelector _loggingLevelSetting;
        private readonly ICurrentUser _currentUser;

        public SettingBool SyncDBSetting
        {
            get { return _syncDBSetting; }
            set
            {
                _syncDBSetting = value;
                OnPropertyChanged(nameof(SyncDBSetting));
            }
        }                
        
        public SettingSelector LoggingLevelSetting
        {
            get { return _loggingLevelSetting; }
            set
            {
                _loggingLevelSetting = value;
                OnPropertyChanged(nameof(LoggingLevelSetting));
            }
        }

        public SettingInput DeviceIdSetting
        {
            get { return _deviceIdSetting; }
            set
            {
                _deviceIdSetting = value;
                OnPropertyChanged(nameof(DeviceIdSetting));
            }
        }

        /// <summary>
        /// Replacing the sign-in setting also raises a change for the domain setting, so bindings
        /// on the domain field re-read it.
        /// </summary>
        public SettingBool DeviceSignInSetting
        {
            get { return _deviceSignInSetting; }
            set
            {
                _deviceSignInSetting = value;
                OnPropertyChanged(nameof(DeviceSignInSetting));
                OnPropertyChanged(nameof(DeviceSignInDomainSetting));
            }
        }

        public SettingInput DeviceSignInDomainSetting
        {
            get { return _deviceSignInDomainSetting; }
            set
            {
                _deviceSignInDomainSetting = value;
                OnPropertyChanged(nameof(DeviceSignInDomainSetting));
            }
        }

        public SettingsDiagnosticsViewModel(ILogger logger, 
            ICommandFactory commandFactory, 
            ISettingsManager settingsManager, 
            ILoggingLevelProvider loggingLevelProvider, 
            IUiUtilities uiUtilities, 
            ICurrentUser currentUser)
        {
            // All six dependencies are checked before any is stored, so a null argument fails
            // construction before any field is set.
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

            Title = Resources.StringResources.settings_tab_diagnostics;

            // Sync DB setting
            _syncDBSetting = new SettingBool(this, nameof(SyncDBSetting))
            {
                Key = SettingKey.SyncDB,
                Title = Resources.StringResources.settings_sync_db_title,
                Description = Resources.StringResources.settings_sync_db_description,
                Value = _settingsManager.GetBool(SettingKey.SyncDB),
                IsEnabled = true
            };

            //Logging level setting
            var loggingLevelSelected = _settingsManager.GetSetting(SettingKey.LoggingLevel) ?? "information";
            // The stored level, or "information" when none is stored, decides which option starts
            // selected.
            _loggingLevelSetting = new SettingSelector(this, nameof(LoggingLevelSetting))
            {
                Key = SettingKey.LoggingLevel,
                Title = Resources.StringResources.settings_logging_level_title,         
                IsEnabled = true
            };
            // Options are added in the order error, information and debug. The match against the
            // stored value is ordinal and case-sensitive, so a stored "Debug" leaves none of the
            // three selected. The selector must exist before this call because the helper copies
            // its IsEnabled.
            _loggingLevelSetting.Options.Add(GetNewSettingSelectorOption(nameof(LoggingLevelSetting),
                    Resources.StringResources.settings_logging_level_error_title,
                    Resources.StringResources.settings_logging_level_error_description,
                    "error", loggingLevelSelected));
            _loggingLevelSetting.Options.Add(GetNewSettingSelectorOption(nameof(LoggingLevelSetting),
                    Resources.StringResources.settings_logging_level_information_title,
                    Resources.StringResources.settings_logging_level_information_description,
                    "information", loggingLevelSelected));
            _loggingLevelSetting.Options.Add(GetNewSettingSelectorOption(nameof(LoggingLevelSetting),
                    Resources.StringResources.settings_logging_level_debug_title,
                    Resources.StringResources.settings_logging_level_debug_description,
                    "debug", loggingLevelSelected));

            // Fix device id
            _deviceIdSetting = new SettingInput(this, nameof(DeviceIdSetting))
            {
                Key = SettingKey.DeviceId,
                Title = Resources.StringResources.settings_device_id_title,
                Description = Resources.StringResources.settings_device_id_description,
                Value = _settingsManager.GetSetting(SettingKey.DeviceId),
                IsEnabled = _currentUser.IsSupervisor
            };

            // Device sign in
            _deviceSignInDomainSetting = new SettingInput(this, nameof(DeviceSignInDomainSetting))
            {
                Key = SettingKey.DeviceSignInDomain,
                Title = Resources.StringResources.settings_device_sign_in_domain,
                Description = Resources.StringResources.settings_device_sign_in_domain_description,
                Value = _settingsManager.GetSetting(SettingKey.DeviceSignInDomain),
                IsEnabled = false
            };
            // Sign-in and its domain both start disabled even for a supervisor; only
            // SetIsSupervisor enables the sign-in toggle, and nothing here enables the domain
            // field.
            _deviceSignInSetting = new SettingBool(this, nameof(DeviceSignInSetting))
            {
                Key = SettingKey.DeviceSignIn,
                Title = Resources.StringResources.settings_set_device_sign_in,
                Description = Resources.StringResources.settings_set_device_sign_in_description,
                Value = _settingsManager.GetBool(SettingKey.DeviceSignIn),
                IsEnabled = false
            };
        }

        /// <summary>
        /// Handles text changes on the device id field and does nothing unless that field is
        /// enabled. The argument is cast directly, so anything other than TextChangedEventArgs
        /// throws InvalidCastException.
        /// </summary>
        internal void SetDeviceIdSetting(object textChanged)
        {
            if (!_deviceIdSetting.IsEnabled) return;

            _logger.Debug($"Running {nameof(SetDeviceIdSetting)} params: {textChanged}");
            var eventArgs = (TextChangedEventArgs)textChanged;
            // A change is ignored when either side is null, for example the first assignment from
            // null text, so only edits from one real string to another are saved.
            if (eventArgs.OldTextValue != null && eventArgs.NewTextValue != null)
            {
                DeviceIdSetting.Value = eventArgs.NewTextValue;
                _settingsManager.SetSetting(_deviceIdSetting.Key, DeviceIdSetting.Value);
            }                    
        }

        /// <summary>
        /// Persists the sign-in toggle from its current Value, not from the argument, and then
        /// recomputes and stores the domain that depends on it.
        /// </summary>
        internal void SetDeviceSignInSetting(object checkedChanged)
        {
            if (!_deviceIdSetting.IsEnabled) return;

            _logger.Debug($"Running {nameof(SetDeviceIdSetting)} params: {checkedChanged}");
            
            _settingsManager.SetBool(DeviceSignInSetting.Key,
                DeviceSignInSetting.Value);
            // The domain follows the toggle. When it is on, the domain is the current user's
            // DomainName, or empty if the user or the name is null. When it is off, the domain is
            // always empty.
            DeviceSignInDomainSetting.Value = DeviceSignInSetting.Value ? _currentUser?.DomainName ?? string.Empty : string.Empty;
            _settingsManager.SetSetting(DeviceSignInDomainSetting.Key,
                DeviceSignInDomainSetting.Value);
        }        

        /// <summary>
        /// Applies a logging-level choice. A null item or one that is not a SettingSelectorOption
        /// is ignored.
        /// </summary>
        internal void SetLoggingLevelSetting(object item)
        {
            if (item == null) return;

            _logger.Debug($"Running LoggingLevelSettingCommand params: {item}");
            var selectedItem = item as SettingSelectorOption;
            if (selectedItem != null)
            {
                // The raw option value is saved before parsing, so the saved string is unaffected
                // by the parse below.
                _settingsManager.SetSetting(_loggingLevelSetting.Key, selectedItem.Value);
                _uiUtilities.RefreshSelectableListView(LoggingLevelSetting.Options, selectedItem);
                // The parse ignores case, so "debug", "error" and "information" become Debug,
                // Error and Information. Any value that fails to parse sets the minimum level to
                // Information.
                if (Enum.TryParse(selectedItem.Value, true, out Serilog.Events.LogEventLevel loggingLevel))
                {
                    _loggingLevelProvider.MinimumLoggingLevel = loggingLevel;
                }
                else
                {
                    _loggingLevelProvider.MinimumLoggingLevel = Serilog.Events.LogEventLevel.Information;
                }
            }
        }

        /// <summary>
        /// Toggles sync-DB. It ignores null items and does nothing while the setting is disabled.
        /// </summary>
        internal void SetSyncDBSetting(object item)
        {
            if (item == null || !_syncDBSetting.IsEnabled) return;

            _logger.Debug($"Running {nameof(SetSyncDBSetting)} params: {item}");
            // By default the current value is inverted, for example when the argument is a tap
            // that carries no checked state. A CheckedChangedEventArgs replaces that with its own
            // Value.
            var value = !_syncDBSetting.Value;
            var eventArgs = item as CheckedChangedEventArgs;
            if (eventArgs != null)
            {
                value = eventArgs.Value;
            }
            _syncDBSetting.Value = value;
            _settingsManager.SetBool(_syncDBSetting.Key, _syncDBSetting.Value);
            // Assigning the same object back through the property raises PropertyChanged. This
            // happens only for EventArgs items, including CheckedChangedEventArgs; other argument
            // types are saved without a notification.
            var itemEventArgs = item as EventArgs;
            if (itemEventArgs != null)
            {
                SyncDBSetting = _syncDBSetting;
            }
        }
        
        /// <summary>
        /// Enables or disables device id editing and the sign-in toggle together; the sign-in
        /// domain field is left unchanged.
        /// </summary>
        public void SetIsSupervisor(bool isSupervisor)
        {
            DeviceIdSetting.IsEnabled = isSupervisor;
            DeviceSignInSetting.IsEnabled = isSupervisor; 
        }

        /// <summary>
        /// Creates one logging-level option, marked Selected only when its value exactly matches
        /// the stored level, and taking IsEnabled from the selector as it stands when the option is
        /// created.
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
                IsEnabled = _loggingLevelSetting.IsEnabled
            };
        }
    }
}
