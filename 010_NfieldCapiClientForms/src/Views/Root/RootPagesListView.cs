/*
 * A list view that clears its selection straight after each selection, so rows don't keep a
 * selected style while ItemSelected still reports taps.
 */
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.Views.Root
{
    internal class RootPagesListView : ListView
    {
        public RootPagesListView() : base()
        {
            this.ItemSelected += KeepsItemsStyleUnselected;
        }
        public RootPagesListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
            this.ItemSelected += KeepsItemsStyleUnselected;
        }

        /// <summary>
        /// Both constructors attach this handler, so it applies with either caching strategy.
        /// </summary>
        private void KeepsItemsStyleUnselected(object sender, SelectedItemChangedEventArgs e)
        {
            this.SelectedItem = null;
        }
    }
}
