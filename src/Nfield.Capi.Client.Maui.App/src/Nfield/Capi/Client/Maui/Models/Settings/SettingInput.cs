/*
 * Text setting identified by a SettingKey, reporting each Value assignment to its view model.
 */
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.ViewModels;

namespace Nfield.Capi.Client.Maui.Models.Settings;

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
            // A null ViewModel skips this call, but the new string, including null, is still
            // stored.
            ViewModel?.OnPropertyChanged(SettingName);
        }
    }
}
