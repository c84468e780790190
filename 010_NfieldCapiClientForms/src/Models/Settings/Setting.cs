/*
 * Base setting row that reports changes of its enabled state to the view model that owns it.
 */
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Forms.ViewModels;

namespace Nfield.Capi.Client.Forms.Models.Settings
{
    /// <summary>
    /// A read-only setting.
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// A null view model suppresses the notifications that IsEnabled would raise.
        /// </summary>
        protected BaseViewModel ViewModel;
        protected string SettingName;

        public string Title { get; set; }

        public string Description { get; set; }

        public Setting(BaseViewModel viewModel, string settingName)
        {
            ViewModel = viewModel;
            SettingName = settingName;
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Notifies under SettingName rather than IsEnabled, so bindings must watch the
                // view model property of that name; it fires even when the value is unchanged.
                _isEnabled = value;
                ViewModel?.OnPropertyChanged(SettingName);
            }
        }
    }
}
