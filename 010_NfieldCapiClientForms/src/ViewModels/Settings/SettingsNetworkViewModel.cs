/*
 * Backs the network settings tab with a server-location selector and an upload sync-mode selector.
 * Each is a SettingSelector whose options are built in the constructor and marked selected by
 * comparing their value with the stored setting. The server options offered depend on
 * App.Distribution, and an editable Other option holds any stored server URL that is not one of
 * the four presets. Choosing a server goes through SelectNewSettingAndSignOutAsync, which sets
 * event tracking and its secret name from the chosen URL, refreshes the option list, clears the
 * client session and signs out. RefreshServerSettingsStatus locks the server choice while a user
 * is signed in.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Forms.Models;
using Nfield.Capi.Client.Forms.Models.Settings;
using Nfield.Capi.Client.Forms.Resources;
using Nfield.Capi.Client.Forms.UI;
using TordeRia;

namespace Nfield.Capi.Client.Forms.ViewModels.Settings
{
    public class SettingsNetworkViewModel : BaseViewModel
    {
        #region fields
        /// <summary>
        /// Preset server URLs. The constructor and SelectNewSettingAndSignOutAsync compare stored
        /// and chosen values to these exact strings, so any textual difference, even a missing
        /// trailing slash, counts as a custom server.
        /// </summary>
        private const string NorthAmericaServerUrl = "https://america.fieldwork.example/";
        private const string AsiaServerUrl = "https://asia.fieldwork.example/";
        private const string ChinaServerUrl = "https://china.fieldwork.example/";
        private const string EuropeServerUrl = "https://europe.fieldwork.example/";
        /// <summary>
        /// Secret names stored under SettingKey.AppCenterSecretName. Which one is written depends
        /// on the selected server.
        /// </summary>
        private const string AppCenterProductionName = "CapiAppCenterProd";
        private const string AppCenterDevName = "CapiAppCenterDev";

        private SettingSelector _serverSetting;
        private SettingSelector _syncModeSetting;
        private readonly IClientSessionProvider _clientSessionProvider;
        private readonly ISettingsManager _settingsManager;
        private readonly ISignOutFunction _signOutFunction;
        private readonly IUiUtilities _uiUtilities;
        private readonly ICurrentUser _currentUser;
        private readonly IAppCenterEventTraker _appCenterWrapper;
        #endregion

        #region public properties
        public SettingSelector ServerSetting
        {
            get => _serverSetting;
            set
            {
                _serverSetting = value;
                OnPropertyChanged();
            }
        }
        
        public SettingSelector SyncModeSetting
        {
            get => _syncModeSetting;
            set
            {
                _syncModeSetting = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region public commands
        /// <summary>
        /// Server choice is editable only when there is no current user or it has no UserName. The
        /// notification then makes bindings re-read ServerSetting.
        /// </summary>
        public void RefreshServerSettingsStatus()
        {
            _serverSetting.IsEnabled = _currentUser == null || _currentUser.UserName == null;
            OnPropertyChanged(nameof(ServerSetting));
        }
        #endregion

        #region constructor
        public SettingsNetworkViewModel(
            IAppCenterEventTraker appCenterWrapper,
            IClientSessionProvider clientSessionProvider, 
            ISettingsManager settingsManager,
            ISignOutFunction signOutFunction,
            IUiUtilities uiUtilities,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(settingsManager, "settingsManager");
            Ensure.ArgumentNotNull(uiUtilities, "uiUtilities");
            Ensure.ArgumentNotNull(signOutFunction, "signOutFunction");
            Ensure.ArgumentNotNull(appCenterWrapper, "appCenterWrapper");
            Ensure.ArgumentNotNull(currentUser, "currentUser");

            _clientSessionProvider = clientSessionProvider;
            _settingsManager = settingsManager;
            _uiUtilities = uiUtilities;
            _signOutFunction = signOutFunction;
            _currentUser = currentUser;
            _appCenterWrapper = appCenterWrapper;

            Title = StringResources.settings_tab_network;
            // Both stored values are read once here. The options built below reflect them only at
            // construction time.
            var syncSetting = _settingsManager.GetSetting(SettingKey.UploadMode);
            var serverSetting = _settingsManager.GetSetting(SettingKey.ServerUrl);
            var value = string.Empty;
            // Other takes the stored URL only when it is not a preset, and a preset URL leaves
            // Other empty so only the preset is selected. An empty or null stored value is also
            // absent from the list, so Other takes it and is marked selected.
            if (!new[] { NorthAmericaServerUrl, AsiaServerUrl, ChinaServerUrl, EuropeServerUrl }.Contains(serverSetting))
            {
                value = serverSetting;
            }

            
            // This selector must exist before any GetNewSettingSelectorOption call, because that
            // helper reads _serverSetting.IsEnabled.
            _serverSetting = new SettingSelector(this,nameof(ServerSetting))
            {
                Key = SettingKey.ServerUrl,
                Title = StringResources.settings_location_title,
                IsEnabled = true
            };
            var serverOptionAmerica = GetNewSettingSelectorOption( nameof(ServerSetting),StringResources.settings_location_america,string.Empty,
                NorthAmericaServerUrl,serverSetting);
            var serverOptionAsia = GetNewSettingSelectorOption( nameof(ServerSetting),StringResources.settings_location_asia,string.Empty,
                AsiaServerUrl, serverSetting);
            var serverOptionChina = GetNewSettingSelectorOption( nameof(ServerSetting),StringResources.settings_location_china,string.Empty,
                ChinaServerUrl,serverSetting);
            var serverOptionEurope = GetNewSettingSelectorOption( nameof(ServerSetting),StringResources.settings_location_europe,string.Empty,
                EuropeServerUrl, serverSetting);
            // The final true makes this option's value editable, so a custom server URL can be
            // entered.
            var serverOptionOthers = GetNewSettingSelectorOption( nameof(ServerSetting),StringResources.settings_location_other,string.Empty,value,
                serverSetting,true);
            // GooglePlay offers all five options and GooglePlayCN offers only China and Other. Any
            // other distribution leaves the server selector with no options.
            switch (App.Distribution)
            {
                case AppDistribution.GooglePlay:
                {
                    _serverSetting.Options.Add(serverOptionAmerica);
                    _serverSetting.Options.Add(serverOptionAsia);
                    _serverSetting.Options.Add(serverOptionChina);
                    _serverSetting.Options.Add(serverOptionEurope);
                    _serverSetting.Options.Add(serverOptionOthers);
                    break;
                }
                case AppDistribution.GooglePlayCN:
                {
                    _serverSetting.Options.Add(serverOptionChina);
                    _serverSetting.Options.Add(serverOptionOthers);
                    break;
                }
            }
            
            _syncModeSetting = new SettingSelector(this,nameof(SyncModeSetting))
            {
                Key = SettingKey.UploadMode,
                Title = StringResources.settings_sync_mode_title,
                IsEnabled = true
            };
            // The option values low, medium and high are compared with the stored UploadMode, so a
            // stored value matching none leaves no sync option selected. These options also copy
            // IsEnabled from the server selector, which is true at this point.
            var lowOption =  GetNewSettingSelectorOption(nameof(SyncModeSetting), StringResources.settings_sync_mode_low_title,
                StringResources.settings_sync_mode_low_description,"low",syncSetting);
            var mediumOption =  GetNewSettingSelectorOption(nameof(SyncModeSetting), StringResources.settings_sync_mode_medium_title,
                string.Empty, "medium",syncSetting);
            var highOption =  GetNewSettingSelectorOption(nameof(SyncModeSetting), StringResources.settings_sync_mode_high_title,
                StringResources.settings_sync_mode_high_description, "high",syncSetting);
            _syncModeSetting.Options.Add(lowOption);
            _syncModeSetting.Options.Add(mediumOption);
            _syncModeSetting.Options.Add(highOption);
        }
        #endregion

        #region public Actions
        /// <summary>
        /// Only a SettingSelectorOption updates tracking. Any other item goes straight to the list
        /// refresh, session clear and sign-out.
        /// </summary>
        internal async Task SelectNewSettingAndSignOutAsync(ISelectableItem itemSetting)
        {
            if (itemSetting is SettingSelectorOption option)
            {
                // Tracking is switched off only when the chosen value is exactly the China URL.
                var isAppCenterEnabled = option.Value != ChinaServerUrl;

                // The three non-China presets map to the production secret name and China maps to
                // an empty name. Anything else, such as a custom Other URL, maps to the dev name.
                var appCenterSecretName = option.Value switch
                {
                    AsiaServerUrl => AppCenterProductionName,
                    EuropeServerUrl => AppCenterProductionName,
                    NorthAmericaServerUrl => AppCenterProductionName,
                    ChinaServerUrl => string.Empty,
                    _ => AppCenterDevName,
                };

                // Tracking is toggled and awaited before the secret name is stored.
                await _appCenterWrapper.SetAllEnabledAsync(isAppCenterEnabled);

                _settingsManager.SetSetting(SettingKey.AppCenterSecretName, appCenterSecretName);
            }

            _uiUtilities.RefreshSelectableListView(ServerSetting.Options, itemSetting);
            // Clears the client session, then awaits sign-out. ConfigureAwait(true) resumes on the
            // captured context.
            _clientSessionProvider.Clear();
            await _signOutFunction.ExecuteAsync().ConfigureAwait(true);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Marks an option selected by exact string equality with the stored value. It copies the
        /// server selector's current IsEnabled into the option, whichever setting the option
        /// belongs to.
        /// </summary>
        private SettingSelectorOption GetNewSettingSelectorOption(string settingName, string title, string description,string value,
            string selected, bool editable = false)
        {
            return new SettingSelectorOption(this,settingName)
            {
                Title = title,
                Description = description,
                Value = value,
                Selected = value == selected,
                EditableValue = editable,
                IsEnabled = _serverSetting.IsEnabled
            };
        }
        #endregion

    }
}
