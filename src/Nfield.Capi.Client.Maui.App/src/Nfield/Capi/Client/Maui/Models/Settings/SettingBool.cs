/*
 * Boolean setting identified by a SettingKey, reporting each Value assignment to its view model.
 */
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.ViewModels;

namespace Nfield.Capi.Client.Maui.Models.Settings;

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
            // Fires on every assignment, even for an unchanged value, and is skipped when
            // ViewModel is null.
            ViewModel?.OnPropertyChanged(SettingName);
        }
    }
}
