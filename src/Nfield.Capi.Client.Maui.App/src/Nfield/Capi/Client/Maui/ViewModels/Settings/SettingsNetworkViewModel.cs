/*
 * Backs the network settings tab. It builds a server-location selector and a sync-mode selector
 * from persisted values. A stored server URL that matches none of the presets is shown as the
 * editable "Other" option. Picking a server sets analytics enablement and a secret-name setting,
 * refreshes the option list, clears the client session and then signs out. Options take their
 * enabled state from the server selector when they are created, so that selector must exist before
 * any option is built.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TordeRia;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.Models.Settings;
using Nfield.Capi.Client.Maui.UI;

namespace Nfield.Capi.Client.Maui.ViewModels.Settings
{
	using Resources = Nfield.Capi.Client.Maui.App.Resources;
	public class SettingsNetworkViewModel : BaseViewModel
	{
		private SettingSelector _serverSetting;
		private SettingSelector _syncModeSetting;

		private readonly IClientSessionProvider _clientSessionProvider;
		private readonly ISettingsManager _settingsManager;
		private readonly ISignOutFunction _signOutFunction;
		private readonly IUiUtilities _uiUtilities;
		private readonly ICurrentUser _currentUser;
		private readonly IAppCenterEventTraker _appCenterWrapper;

		public SettingSelector ServerSetting
		{
			get
			{
				return _serverSetting;
			}
			set
			{
				_serverSetting = value;
				OnPropertyChanged("ServerSetting");
			}
		}

		public SettingSelector SyncModeSetting
		{
			get
			{
				return _syncModeSetting;
			}
			set
			{
				_syncModeSetting = value;
				OnPropertyChanged("SyncModeSetting");
			}
		}


		public void RefreshServerSettingsStatus()
		{
			// Server choice is enabled only when no user name is set. This changes the selector
			// alone, not the IsEnabled values the options copied at construction.
			_serverSetting.IsEnabled = (_currentUser == null || _currentUser.UserName == null);
			OnPropertyChanged("ServerSetting");
		}

		public SettingsNetworkViewModel(IAppCenterEventTraker appCenterWrapper,
			IClientSessionProvider clientSessionProvider, ISettingsManager settingsManager,
			ISignOutFunction signOutFunction, IUiUtilities uiUtilities, ICurrentUser currentUser)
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

			this.Title = Resources.StringResources.settings_tab_network;

			string syncModeSetting = _settingsManager.GetSetting(SettingKey.SyncMode);
			string serverSetting = _settingsManager.GetSetting(SettingKey.ApiUrl);

			var otherUrl = string.Empty;
			string[] arrayUrl = new string[] { "https://americas.survey-server.example/", "https://asia.survey-server.example/", "https://china.survey-server.example/", "https://europe.survey-server.example/" };
			// A URL outside the presets becomes the Other option's value, so it is shown and
			// selected there. A preset URL leaves Other with an empty value.
			if (arrayUrl.Contains(serverSetting) == false)
			{
				otherUrl = serverSetting;
			}

			// This must be created before any GetNewSettingSelectorOption call, because that
			// method reads _serverSetting.IsEnabled.
			_serverSetting = new SettingSelector(this, "ServerSetting")
			{
				Key = SettingKey.ApiUrl,
				Title = Resources.StringResources.settings_location_title,
				IsEnabled = true
			};

			var settingSelectorOptionAmerica = GetNewSettingSelectorOption("ServerSetting", Resources.StringResources.settings_location_america,
				string.Empty, "https://americas.survey-server.example/", serverSetting);
			var settingSelectorOptionAsia = GetNewSettingSelectorOption("ServerSetting", Resources.StringResources.settings_location_asia,
				string.Empty, "https://asia.survey-server.example/", serverSetting);
			var settingSelectorOptionChina = GetNewSettingSelectorOption("ServerSetting", Resources.StringResources.settings_location_china,
				string.Empty, "https://china.survey-server.example/", serverSetting);
			var settingSelectorOptionEurope = GetNewSettingSelectorOption("ServerSetting", Resources.StringResources.settings_location_europe,
				string.Empty, "https://europe.survey-server.example/", serverSetting);
			var settingSelectorOptionOther = GetNewSettingSelectorOption("ServerSetting", Resources.StringResources.settings_location_other, string.Empty, otherUrl, serverSetting, true);

			// Global lists all five options and China lists only China and Other. Any other
			// distribution leaves the server list empty.
			switch (App.App.Distribution)
			{
				case AppDistribution.Global:
					_serverSetting.Options.Add(settingSelectorOptionAmerica);
					_serverSetting.Options.Add(settingSelectorOptionAsia);
					_serverSetting.Options.Add(settingSelectorOptionChina);
					_serverSetting.Options.Add(settingSelectorOptionEurope);
					_serverSetting.Options.Add(settingSelectorOptionOther);
					break;
				case AppDistribution.China:
					_serverSetting.Options.Add(settingSelectorOptionChina);
					_serverSetting.Options.Add(settingSelectorOptionOther);

					break;
			}



			_syncModeSetting = new SettingSelector(this, "SyncModeSetting")
			{
				Key = SettingKey.SyncMode,
				Title = Resources.StringResources.settings_sync_mode_title,
				IsEnabled = true
			};

			// An option is selected when its value ("low", "medium" or "high") equals the stored
			// sync mode. If nothing matches, no option is selected.
			_syncModeSetting.Options.Add(GetNewSettingSelectorOption("SyncModeSetting", Resources.StringResources.settings_sync_mode_low_title,
				Resources.StringResources.settings_sync_mode_low_description, "low", syncModeSetting));
			_syncModeSetting.Options.Add(GetNewSettingSelectorOption("SyncModeSetting", Resources.StringResources.settings_sync_mode_medium_title,
				string.Empty, "medium", syncModeSetting));
			_syncModeSetting.Options.Add(GetNewSettingSelectorOption("SyncModeSetting", Resources.StringResources.settings_sync_mode_high_title,
				Resources.StringResources.settings_sync_mode_high_description, "high", syncModeSetting));
		}

		internal async Task SelectNewSettingAndSignOutAsync(ISelectableItem itemSetting)
		{
			if (itemSetting is SettingSelectorOption setting)
			{
				// Analytics is disabled only for the China preset URL. Every other URL, including
				// a custom one, enables it.
				var appCenterEnabled = setting.Value != "https://china.survey-server.example/";
				// The three other presets map to the production name and China maps to an empty
				// name. Any custom URL falls to the development name.
				string appCenterSecretName = setting.Value switch
				{
					"https://asia.survey-server.example/" => "CapiAppCenterProd",
					"https://europe.survey-server.example/" => "CapiAppCenterProd",
					"https://americas.survey-server.example/" => "CapiAppCenterProd",
					"https://china.survey-server.example/" => string.Empty,
					_ => "CapiAppCenterDev"
				};

				await _appCenterWrapper.SetAllEnabledAsync(appCenterEnabled);
				_settingsManager.SetSetting(SettingKey.AppCenterSecretName, appCenterSecretName);
			}
			// This runs even when the item is not a SettingSelectorOption, in which case the
			// analytics settings are left unchanged.
			_uiUtilities.RefreshSelectableListView(ServerSetting.Options, itemSetting);

			// Signout is done after 'clear', otherwise an exception could be thrown when performing a last synchronisation
			_clientSessionProvider.Clear();

			// The cast throws at runtime if the injected sign-out function does not implement
			// IFunctionAsync<bool>. The returned bool is not used.
			await ((IFunctionAsync<bool>)_signOutFunction).ExecuteAsync().ConfigureAwait(true);
		}

		/// <summary>
		/// Selection uses exact string equality with the stored value, so a trailing-slash
		/// difference leaves the option unselected.
		/// </summary>
		private SettingSelectorOption GetNewSettingSelectorOption(string settingName, string title, string description, string value, string selected, bool editable = false)
		{
			return new SettingSelectorOption(this, settingName)
			{
				Title = title,
				Description = description,
				Value = value,
				Selected = value == selected,
				EditableValue = editable,
				IsEnabled = _serverSetting.IsEnabled
			};
		}
	}
}
