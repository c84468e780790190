/*
 * View model for the fieldwork tab host; it only sets the localized title.
 */
namespace Nfield.Capi.Client.Forms.ViewModels.Root
{
    using Resources;

    public class RootTabbedViewModel : BaseViewModel
    {
        public RootTabbedViewModel()
        {
            this.Title = StringResources.title_fieldwork;
        }
    }
}
