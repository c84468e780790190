/*
 * Holds a boolean setting and raises a property-changed notification named after the setting on
 * ViewModel whenever Value is assigned.
 */
using Obdetec.Capi.Client.Core.FormsInterfaces;
using Obdetec.Capi.Client.Forms.ViewModels;

namespace Obdetec.Capi.Client.Forms.Models.Settings
{
    public class SettingBool : Setting
    {
        private bool _value;

        public SettingBool(BaseViewModel viewModel, string settingName) : base(viewModel, settingName)
        {
        }

        public SettingKey Key { get; set; }

        public bool Value
        {
            get => _value;
            set
            {
                _value = value;
                // Fires even if the value did not change, and is skipped when ViewModel is null.
                ViewModel?.OnPropertyChanged(SettingName);
            }
        }
    }
}
