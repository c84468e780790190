/*
 * Data holder for one setting: its key, texts, type, and a raw value alongside a text form of that
 * value.
 */
using Nfield.Capi.Client.Core.FormsInterfaces;

namespace Nfield.Capi.Client.Forms.Models
{
    public class Setting
    {
        public SettingKey Key { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public SettingType Type { get; set; }
        public string Value { get; set; }
        public string TextValue { get; set; }
    }
}
