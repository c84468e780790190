
/*
 * View model for the settings tabs container; it only sets the localized page title.
 */
namespace Nfield.Capi.Client.Maui.ViewModels.Settings
{
	using Resources = Nfield.Capi.Client.Maui.App.Resources;
	public class SettingsTabbedViewModel : BaseViewModel
	{
		public SettingsTabbedViewModel()
		{
			Title = Resources.StringResources.title_settings;
		}
	}
}
