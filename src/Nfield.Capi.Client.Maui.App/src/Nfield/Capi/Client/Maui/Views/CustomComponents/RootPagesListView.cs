/*
 * A list view that never keeps a selection, because each ItemSelected clears SelectedItem and
 * items keep their unselected style.
 */
namespace Nfield.Capi.Client.Maui.Views.CustomComponents;

public class RootPagesListView : ListView
{
    #region Constructors

    public RootPagesListView()
        : base()
    {
        ItemSelected += KeepsItemsStyleUnselected;
        // Only the parameterless constructor forces the vertical scroll bar to stay visible.
        VerticalScrollBarVisibility = ScrollBarVisibility.Always;
    }

    public RootPagesListView(ListViewCachingStrategy cachingStrategy)
        : base(cachingStrategy)
    {
        ItemSelected += KeepsItemsStyleUnselected;
    }

    #endregion


    #region Methods

    private void KeepsItemsStyleUnselected(object? sender, SelectedItemChangedEventArgs e)
    {
        // Clearing the selection inside its own event raises ItemSelected with null. Setting null
        // again is then no change, so the handler stops there.
        SelectedItem = null;
    }

    #endregion
}
