using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.Views.CustomComponents
{
    /// <summary>
    /// An override of Xamarin's Listview that does not highlight items when clicked, 
    /// to prevent Nfield container list items from behaving funny.
    /// </summary>
    public class RootPagesListView : ListView
    {
        public RootPagesListView()
            : base()
        {
            // Clearing the selection as soon as it is set means no row stays highlighted after a
            // tap.
            this.ItemSelected += this.KeepsItemsStyleUnselected;
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Always;
        }

        public RootPagesListView(ListViewCachingStrategy cachingStrategy)
            : base(cachingStrategy)
        {
            // This constructor leaves the default vertical scroll bar visibility.
            this.ItemSelected += this.KeepsItemsStyleUnselected;
        }

        private void KeepsItemsStyleUnselected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null raises ItemSelected again with a null item, which just
            // clears it once more.
            this.SelectedItem = null;
        }
    }
}
