/*
 * Base for a setting shown by a view model; changing IsEnabled notifies that view model under the
 * setting's name so bindings on that name refresh.
 */
using Nfield.Capi.Client.Maui.ViewModels;

namespace Nfield.Capi.Client.Maui.Models.Settings;

public class Setting
{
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
            _isEnabled = value;
            // Skipped when no view model was given; the notice is raised on every set, even when
            // the value is unchanged.
            ViewModel?.OnPropertyChanged(SettingName);
        }
    }
}
