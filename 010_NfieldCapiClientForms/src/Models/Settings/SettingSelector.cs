/*
 * Multiple choice setting whose choices live in an observable collection created once in the
 * constructor.
 */
using System.Collections.ObjectModel;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Forms.ViewModels;

namespace Nfield.Capi.Client.Forms.Models.Settings
{
    /// <summary>
    /// Multiple choice setting.
    /// </summary>
    public class SettingSelector : Setting
    {
        public SettingKey Key { get; set; }
        /// <summary>
        /// The private setter keeps the same instance for the object's life, so views bound to it
        /// see items being added and removed.
        /// </summary>
        public ObservableCollection<ISelectableItem> Options { get; private set; }

        public SettingSelector(BaseViewModel viewModel, string settingName) : base(viewModel, settingName)
        {
            Options = new ObservableCollection<ISelectableItem>();
        }
    }
}
