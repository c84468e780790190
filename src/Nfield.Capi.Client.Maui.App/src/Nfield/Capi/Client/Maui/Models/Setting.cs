/*
 * Plain data for one setting: its key and type plus title, description, value and text value.
 */
using Nfield.Capi.Client.Core.FormsInterfaces;

namespace Nfield.Capi.Client.Maui.Models;

public class Setting
{
    public SettingKey Key { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    public SettingType Type { get; set; }

    public string Value { get; set; }

    public string TextValue { get; set; }
}
