/*
 * Helpers for the MAUI UI: moving the single selection in a selectable list, forcing bound list
 * views to redraw, and updating the sign-out button on the flyout menu page. Both list methods
 * lock one shared object.
 */
using System.Collections.ObjectModel;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.Views;
using TordeRia;

namespace Nfield.Capi.Client.Maui.UI;

public class UiUtilities : IUiUtilities
{

    /// <summary>
    /// Monitor locks are reentrant, so RefreshSelectableListView can call RefreshListView while it
    /// already holds this lock.
    /// </summary>
    private readonly object syncObj = new();
    public UiUtilities() { }

    private static MainNavigationPage? RootPage => Application.Current.MainPage as MainNavigationPage;
    private static MainMenuPage? MenuPage => RootPage.Flyout as MainMenuPage;

    public void RefreshSelectableListView(ObservableCollection<ISelectableItem> collection, ISelectableItem item)
    {
        lock (syncObj)
        {
            // Only the first selected item is cleared and only the first item whose Value matches
            // is selected; if nothing matches, no item remains selected.
            var selected = collection.FirstOrDefault(opt => opt.Selected);
            if (selected != null)
                selected.Selected = false;

            var survey = collection.FirstOrDefault(opt => opt.Value == item.Value);
            if (survey != null)
                survey.Selected = true;

            RefreshListView(collection);
        }
    }

    public void RefreshListView<T>(ObservableCollection<T> collection)
    {
        Ensure.ArgumentNotNull(collection, nameof(collection));

        lock (syncObj)
        {
            // Removing and reinserting each item at the same index leaves the order and contents
            // unchanged but raises a Remove and an Add notification for each index. That makes
            // bound views redraw items whose properties changed, such as Selected.
            for (var x = 0; x < collection.Count; x++)
            {
                var item = collection[x];
                collection.RemoveAt(x);
                collection.Insert(x, item);
            }
        }
    }

    public void UpdateSignOutButtonStatus() => MenuPage.UpdateSignOutButtonStatus();
}
