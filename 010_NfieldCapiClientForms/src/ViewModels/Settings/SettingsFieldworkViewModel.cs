/*
 * Backs the fieldwork settings tab with four boolean settings, each a SettingBool that the
 * constructor seeds from ISettingsManager under its SettingKey. The command methods are the write
 * path. Each one works out a new value, either from a CheckedChangedEventArgs or by flipping the
 * current value. It stores that value on the SettingBool, persists it through SetBool, and in some
 * cases reassigns the matching property so change notification fires. Changing the quota page
 * option also tells the main navigation page which quota page to use.
 */
using System;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Forms.Resources;
using Nfield.Capi.Client.Forms.Views;
using Serilog;
using TordeRia;
using Nfield.Capi.Client.Forms.Models.Settings;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.ViewModels.Settings
{
    public class SettingsFieldworkViewModel : BaseViewModel
    {
        #region private fields
        private readonly ILogger _logger; 
        private readonly ISettingsManager _settingsManager;
        private readonly IMainNavigationPage _mainNavigationPage;

        #endregion

        #region public fields

        /// <summary>
        /// Backing fields for the bindable properties. The commands change these instances in
        /// place, then assign them back through the properties when they want a notification.
        /// </summary>
        internal SettingBool _copyAddressSetting;
        internal SettingBool _scrollToPreviousSetting;
        internal SettingBool _autoSaveSetting;
        internal SettingBool _keyboardBehaviorSetting;
        internal SettingBool _useOldQuotaPageSetting;

        /// <summary>
        /// The setter raises OnPropertyChanged on every assignment, with no equality check, so
        /// assigning the same instance back still notifies bindings.
        /// </summary>
        public SettingBool CopyAddressSetting
        {
            get => _copyAddressSetting;
            set
            {
                _copyAddressSetting = value;
                OnPropertyChanged();
            }
        }
        public SettingBool ScrollToPreviousSetting
        {
            get => _scrollToPreviousSetting;
            set
            {
                _scrollToPreviousSetting = value;
                OnPropertyChanged();
            }
        }
        public SettingBool KeyboardBehaviorSetting
        {
            get => _keyboardBehaviorSetting;
            set
            {
                _keyboardBehaviorSetting = value;
                OnPropertyChanged();
            }
        }
        public SettingBool UseOldQuotaPageSetting
        {
            get => _useOldQuotaPageSetting;
            set
            {
                _useOldQuotaPageSetting = value;
                OnPropertyChanged();
            }
        }
        
        #endregion
        
        #region constructors
        public SettingsFieldworkViewModel(ILogger logger, IMainNavigationPage mainNavigationPage, ISettingsManager settingsManager)
        {
            Ensure.ArgumentNotNull(settingsManager, "settingsManager");
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(mainNavigationPage, "mainNavigationPage");

            this._logger = logger;
            this._settingsManager = settingsManager;
            this._mainNavigationPage = mainNavigationPage;

            Title = StringResources.settings_tab_fieldwork;

            // Each SettingBool gets this view model and its property name, reads its starting
            // Value from the stored setting for its key, and starts enabled.
            _copyAddressSetting = new SettingBool(this,nameof(CopyAddressSetting))
            {
                Key = SettingKey.CopyAddress,
                Title = StringResources.settings_copy_address_title,
                Description = StringResources.settings_copy_address_description,
                Value = _settingsManager.GetBool(SettingKey.CopyAddress),
                IsEnabled = true
            };
            
            // The property name and the stored key differ here: this setting is kept under
            // DisableKeyboardSwitchQuestion.
            _keyboardBehaviorSetting = new SettingBool(this,nameof(KeyboardBehaviorSetting))
            {
                Key = SettingKey.DisableKeyboardSwitchQuestion,
                Title = StringResources.settings_interviewing_keyboard_behavior_title,
                Description = StringResources.settings_interviewing_keyboard_behavior_description,
                Value = _settingsManager.GetBool(SettingKey.DisableKeyboardSwitchQuestion),
                IsEnabled = true
            };
            
            _useOldQuotaPageSetting = new SettingBool(this,nameof(UseOldQuotaPageSetting))
            {
                Key = SettingKey.UseOldQuotaPage,
                Title = StringResources.settings_quota_page_selection_title,
                Description = StringResources.settings_quota_page_selection_description,
                Value = _settingsManager.GetBool(SettingKey.UseOldQuotaPage),
                IsEnabled = true
            };
            
            _scrollToPreviousSetting = new SettingBool(this,nameof(ScrollToPreviousSetting))
            {
                Key = SettingKey.ScrollToPrevious,
                Title = StringResources.settings_scrollto_previous_title,
                Description = StringResources.settings_scrollto_previous_description,
                Value = _settingsManager.GetBool(SettingKey.ScrollToPrevious),
                IsEnabled = true
            };
        }
        #endregion
        
        #region commands
        /// <summary>
        /// Accepts either a checked-change event or another input object. A null input or a
        /// disabled setting does nothing, and nothing is persisted.
        /// </summary>
        public void CopyAddressSettingCommand(object item)
        {
            if (item == null || !_copyAddressSetting.IsEnabled) return;
            _logger.Debug($"Running CopyAddressSettingCommand params: {item}");
            
            // By default the current value is flipped. A CheckedChangedEventArgs overrides this
            // with the control's own state: stored true plus an event with Value true stays true
            // instead of toggling to false.
            var newValue = !_copyAddressSetting.Value;
            if (item is CheckedChangedEventArgs args)
                newValue = args.Value;
            
            _copyAddressSetting.Value = newValue;
            // The in-memory value is updated first, so SetBool stores the value just assigned.
            _settingsManager.SetBool(_copyAddressSetting.Key,_copyAddressSetting.Value);

            // CheckedChangedEventArgs derives from EventArgs, so this re-raise also covers
            // checked-change events. An item that is not an EventArgs is toggled and persisted
            // without the property notification.
            if (item is EventArgs)
                CopyAddressSetting = _copyAddressSetting;
        }
        /// <summary>
        /// Same flow as CopyAddressSettingCommand, applied to the scroll-to-previous setting and
        /// its key.
        /// </summary>
        public void ScrollToPreviousSettingCommand(object item)
        {
            if (item == null || !_scrollToPreviousSetting.IsEnabled) return;
            _logger.Debug($"Running ScrollToPreviousSettingCommand params: {item}");
            
            var newValue = !_scrollToPreviousSetting.Value;
            if (item is CheckedChangedEventArgs args)
                newValue = args.Value;
            
            _scrollToPreviousSetting.Value = newValue;
            _settingsManager.SetBool(_scrollToPreviousSetting.Key,_scrollToPreviousSetting.Value);

            if (item is EventArgs)
                ScrollToPreviousSetting = _scrollToPreviousSetting;
        }
        /// <summary>
        /// Unlike the object-based commands, this one takes EventArgs and does not check IsEnabled,
        /// so it acts on any non-null argument.
        /// </summary>
        public void KeyboardBehaviorClickSettingCommand(EventArgs item)
        {
            if (item == null) return;
            _logger.Debug($"Running KeyboardBehaviorClickSettingCommand params: {item}");
            
            var newValue = !_keyboardBehaviorSetting.Value;
            if (item is CheckedChangedEventArgs args)
                newValue = args.Value;
            
            _keyboardBehaviorSetting.Value = newValue;
            _settingsManager.SetBool(_keyboardBehaviorSetting.Key,_keyboardBehaviorSetting.Value);

            // Only events other than CheckedChangedEventArgs, such as a tap, reassign the
            // property. Stored false plus a tap gives true, persists true and raises the
            // notification. A checked-change event with Value false persists false without
            // re-raising.
            if (!(item is CheckedChangedEventArgs))
                KeyboardBehaviorSetting = _keyboardBehaviorSetting;
        }
        /// <summary>
        /// Follows KeyboardBehaviorClickSettingCommand, then also passes the new value to the main
        /// navigation page.
        /// </summary>
        public void UseOldQuotaPageClickSettingCommand(EventArgs item)
        {
            if (item == null) return;
            _logger.Debug($"Running UseOldQuotaPageClickSettingCommand params: {item}");
            
            var newValue = !_useOldQuotaPageSetting.Value;
            if (item is CheckedChangedEventArgs args)
                newValue = args.Value;
            
            _useOldQuotaPageSetting.Value = newValue;
            _settingsManager.SetBool(_useOldQuotaPageSetting.Key,_useOldQuotaPageSetting.Value);

            if (!(item is CheckedChangedEventArgs))
                UseOldQuotaPageSetting = _useOldQuotaPageSetting;
            
            // Runs after the value is persisted and uses the same newValue, so the navigation page
            // and the stored setting agree.
            _mainNavigationPage.SetQuotaPage(newValue);
        }
        #endregion
    }
}
