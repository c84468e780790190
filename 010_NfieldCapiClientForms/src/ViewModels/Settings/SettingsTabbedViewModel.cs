/*
 * Gives the settings tab container its localized title; it holds no other state.
 */
using Nfield.Capi.Client.Forms.Resources;

namespace Nfield.Capi.Client.Forms.ViewModels.Settings
{
    public class SettingsTabbedViewModel : BaseViewModel
    {
        public SettingsTabbedViewModel()
        {
            Title = StringResources.title_settings;
        }
    }
}
