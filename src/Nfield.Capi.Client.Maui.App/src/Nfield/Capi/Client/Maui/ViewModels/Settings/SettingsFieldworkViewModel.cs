/*
 * Backs the fieldwork settings tab. Each option is a SettingBool built from its persisted value in
 * the constructor. Each command works out the new value from the event, writes it to both the
 * model and the settings manager, and in some cases reassigns the property to raise
 * PropertyChanged. Tap-style events flip the current value. Checkbox events use the checkbox's own
 * value.
 */
using System;
using System.Diagnostics;
using Microsoft.Maui.Controls;
using TordeRia;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.Models.Settings;
using Nfield.Capi.Client.Maui.Views;
using Serilog;

namespace Nfield.Capi.Client.Maui.ViewModels.Settings
{
	using Resources = Nfield.Capi.Client.Maui.App.Resources;
	public class SettingsFieldworkViewModel : BaseViewModel
	{
		private readonly ILogger _logger;
		private readonly ISettingsManager _settingsManager;
		private readonly IMainNavigationPage _mainNavigationPage;

		/// <summary>
		/// Only four of these are initialised in the constructor.
		/// </summary>
		internal SettingBool _copyAddressSetting;
		internal SettingBool _scrollToPreviousSetting;
		internal SettingBool _autoSaveSetting;
		internal SettingBool _keyboardBehaviorSetting;
		internal SettingBool _useOldQuotaPageSetting;

		public SettingBool CopyAddressSetting
		{
			get => _copyAddressSetting;
			set
			{
				_copyAddressSetting = value;
				OnPropertyChanged("CopyAddressSetting");
			}
		}

		public SettingBool ScrollToPreviousSetting
		{
			get => _scrollToPreviousSetting;
			set
			{
				_scrollToPreviousSetting = value;
				OnPropertyChanged("ScrollToPreviousSetting");
			}
		}

		public SettingBool KeyboardBehaviorSetting
		{
			get => _keyboardBehaviorSetting;
			set
			{
				_keyboardBehaviorSetting = value;
				OnPropertyChanged("KeyboardBehaviorSetting");
			}
		}

		public SettingBool UseOldQuotaPageSetting
		{
			get => _useOldQuotaPageSetting;
			set
			{
				_useOldQuotaPageSetting = value;
				OnPropertyChanged("UseOldQuotaPageSetting");
			}
		}

		public SettingsFieldworkViewModel(ILogger logger, IMainNavigationPage mainNavigationPage,
			ISettingsManager settingsManager)
		{
			Ensure.ArgumentNotNull(settingsManager, "settingsManager");
			Ensure.ArgumentNotNull(logger, "logger");
			Ensure.ArgumentNotNull(mainNavigationPage, "mainNavigationPage");

			this._logger = logger;
			this._settingsManager = settingsManager;
			this._mainNavigationPage = mainNavigationPage;

			this.Title = Resources.StringResources.settings_tab_fieldwork;

			this._copyAddressSetting = new SettingBool(this, "CopyAddressSetting")
			{
				Key = SettingKey.CopyAddress,
				Title = Resources.StringResources.settings_copy_address_title,
				Description = Resources.StringResources.settings_copy_address_description,
				Value = this._settingsManager.GetBool(SettingKey.CopyAddress),
				IsEnabled = true
			};

			this._keyboardBehaviorSetting = new SettingBool(this, "KeyboardBehaviorSetting")
			{
				Key = SettingKey.InterviewingKeyboardBehavior,
				Title = Resources.StringResources.settings_interviewing_keyboard_behavior_title,
				Description = Resources.StringResources.settings_interviewing_keyboard_behavior_description,
				Value = this._settingsManager.GetBool(SettingKey.InterviewingKeyboardBehavior),
				IsEnabled = true
			};

			this._useOldQuotaPageSetting = new SettingBool(this, "UseOldQuotaPageSetting")
			{
				Key = SettingKey.UseOldQuotaPage,
				Title = Resources.StringResources.settings_quota_page_selection_title,
				Description = Resources.StringResources.settings_quota_page_selection_description,
				Value = this._settingsManager.GetBool(SettingKey.UseOldQuotaPage),
				IsEnabled = true
			};

			this._scrollToPreviousSetting = new SettingBool(this, "ScrollToPreviousSetting")
			{
				Key = SettingKey.ScrollToPrevious,
				Title = Resources.StringResources.settings_scrollto_previous_title,
				Description = Resources.StringResources.settings_scrollto_previous_description,
				Value = this._settingsManager.GetBool(SettingKey.ScrollToPrevious),
				IsEnabled = true
			};
		}

		public void CopyAddressSettingCommand(object item)
		{
			// Null input or a disabled setting leaves both the model and the stored value
			// untouched.
			if (item == null || _copyAddressSetting.IsEnabled == false)
			{
				return;
			}

			_logger.Debug($"Running CopyAddressSettingCommand params: {item}");

			// The default is to flip the value. For example, stored false with a tap gives true,
			// and a CheckedChangedEventArgs with Value false gives false.
			var isChecked = !_copyAddressSetting.Value;
			if (item is CheckedChangedEventArgs checkBox)
			{
				isChecked = checkBox.Value;
			}

			_copyAddressSetting.Value = isChecked;
			_settingsManager.SetBool(_copyAddressSetting.Key, _copyAddressSetting.Value);
			// CheckedChangedEventArgs is also an EventArgs, so checkbox and tap events both raise
			// the notification. Any non-EventArgs argument updates the value without one.
			if (item is EventArgs)
			{
				this.CopyAddressSetting = _copyAddressSetting;
			}
		}

		public void ScrollToPreviousSettingCommand(object item)
		{
			if (item == null || _scrollToPreviousSetting.IsEnabled == false)
			{
				return;
			}

			_logger.Debug($"Running ScrollToPreviousSettingCommand params: {item}");

			var isChecked = !_scrollToPreviousSetting.Value;
			if (item is CheckedChangedEventArgs checkBox)
			{
				isChecked = checkBox.Value;
			}

			_scrollToPreviousSetting.Value = isChecked;
			_settingsManager.SetBool(_scrollToPreviousSetting.Key, _scrollToPreviousSetting.Value);
			if (item is EventArgs)
			{
				this.ScrollToPreviousSetting = _scrollToPreviousSetting;
			}
		}

		/// <summary>
		/// Unlike the two commands above, this one does not check IsEnabled.
		/// </summary>
		public void KeyboardBehaviorClickSettingCommand(EventArgs item)
		{
			if (item == null)
			{
				return;
			}

			_logger.Debug($"Running KeyboardBehaviorClickSettingCommand params: {item}");

			var isChecked = !_keyboardBehaviorSetting.Value;
			if (item is CheckedChangedEventArgs checkBox)
			{
				isChecked = checkBox.Value;
			}

			_keyboardBehaviorSetting.Value = isChecked;
			_settingsManager.SetBool(_keyboardBehaviorSetting.Key,
				_keyboardBehaviorSetting.Value);
			// Only non-checkbox events re-notify, since a checkbox change already shows the new
			// state.
			if (item is CheckedChangedEventArgs == false)
			{
				this.KeyboardBehaviorSetting = _keyboardBehaviorSetting;
			}
		}

		public void UseOldQuotaPageClickSettingCommand(EventArgs item)
		{
			if (item == null)
			{
				return;
			}

			_logger.Debug($"Running UseOldQuotaPageClickSettingCommand params: {item}");

			// With a tap, true becomes false; with a checkbox event the event's Value is used as
			// given.
			var newValue = !_useOldQuotaPageSetting.Value;
			if (item is CheckedChangedEventArgs args)
			{
				newValue = args.Value;
			}

			_useOldQuotaPageSetting.Value = newValue;
			_settingsManager.SetBool(_useOldQuotaPageSetting.Key, _useOldQuotaPageSetting.Value);

			if (item is CheckedChangedEventArgs == false)
			{
				this.UseOldQuotaPageSetting = _useOldQuotaPageSetting;
			}
		}
	}
}
