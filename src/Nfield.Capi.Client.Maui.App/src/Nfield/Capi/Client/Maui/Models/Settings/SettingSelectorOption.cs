/*
 * One selectable option of a setting, with an Id and a text Value; changes to Selected and to
 * Value are both reported under the same SettingName.
 */
using Nfield.Capi.Client.Maui.ViewModels;

namespace Nfield.Capi.Client.Maui.Models.Settings;

public class SettingSelectorOption : Setting, ISelectableItem
{
    private bool _selected;
    private string _value;

    public SettingSelectorOption(BaseViewModel viewModel, string settingName) : base(viewModel, settingName) { }

    /// <summary>
    /// Passes no view model and an empty setting name to the base constructor.
    /// </summary>
    public SettingSelectorOption() : base(null, string.Empty)
    {
    }

    public int Id { get; set; }

    public bool Selected
    {
        set
        {
            _selected = value;
            ViewModel?.OnPropertyChanged(SettingName);
        }
        get => _selected;
    }

    public string Value
    {
        get => _value;
        set
        {
            _value = value;
            ViewModel?.OnPropertyChanged(SettingName);
        }
    }

    public bool EditableValue { get; set; }
}
