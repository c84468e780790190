/*
 * Holds a text setting and raises a property-changed notification named after the setting on
 * ViewModel whenever Value is assigned.
 */
using Obdetec.Capi.Client.Core.FormsInterfaces;
using Obdetec.Capi.Client.Forms.ViewModels;

namespace Obdetec.Capi.Client.Forms.Models.Settings
{
    public class SettingInput : Setting
    {
        private string _value;

        public SettingInput(BaseViewModel viewModel, string settingName) : base(viewModel, settingName)
        {
        }

        public SettingKey Key { get; set; }

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                // Fires even if the text did not change, and is skipped when ViewModel is null.
                ViewModel?.OnPropertyChanged(SettingName);
            }
        }
    }
}
