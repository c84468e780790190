/*
 * View model for the root tabbed page; it only sets the title to the fieldwork text.
 */
using StringResources = Nfield.Capi.Client.Maui.App.Resources.StringResources;

namespace Nfield.Capi.Client.Maui.ViewModels.Root
{
    public class RootTabbedViewModel : BaseViewModel
    {
        public RootTabbedViewModel()
        {
            Title = StringResources.title_fieldwork;
        }
    }
}
