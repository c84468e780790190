/*
 * A setting that also carries a key and a collection of selectable options. The collection starts
 * empty and, since its setter is private, can only be changed through the collection itself.
 */
using System.Collections.ObjectModel;

using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.ViewModels;

namespace Nfield.Capi.Client.Maui.Models.Settings;

public class SettingSelector : Setting
{
    public SettingKey Key { get; set; }

    public ObservableCollection<ISelectableItem> Options { get; private set; }

    public SettingSelector(BaseViewModel viewModel, string settingName)
        : base(viewModel, settingName)
    {
        Options = [];
    }
}
