/*
 * Holds list-cell models and subscribes to the click event of every item, both items passed to the
 * constructor and items added later. When any item raises that event, every item in the collection
 * raises a ListItemData property change so all bound cells refresh.
 */
using Microsoft.Maui.Controls;
using Nfield.Capi.Client.Maui.ViewModels.DataTemplates;
using System.Collections.ObjectModel;
using System.Linq;

namespace Nfield.Capi.Client.Maui.App.Views.DataTemplates;

public class ObservableCollectionListItemViewCellModel : ObservableCollection<ListItemViewCellModel>
{
    public ObservableCollectionListItemViewCellModel()
    {
        CollectionChanged += ObservableCollectionListItemViewCellModel_CollectionChanged;
    }

    public ObservableCollectionListItemViewCellModel(IEnumerable<ListItemViewCellModel> collection) : base(collection)
    {
        if (collection != null)
        {
            // The base constructor copies these items without raising CollectionChanged, so they
            // are subscribed here.
            collection
            .OfType<ListItemViewCellModel>()
            .ToList()
            .ForEach(x => x.OnElementClickedToShow += Element_OnContextMenuButtonClicked);
        }
        CollectionChanged += ObservableCollectionListItemViewCellModel_CollectionChanged;
    }

    private void ObservableCollectionListItemViewCellModel_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Add and Replace supply NewItems; a Reset from Clear has none, so nothing is subscribed
        // then.
        var newItems = e.NewItems;

        if (newItems != null)
        {
            newItems
                .OfType<ListItemViewCellModel>()
                .ToList()
                .ForEach(x => x.OnElementClickedToShow += Element_OnContextMenuButtonClicked);
        }
    }

    private void Element_OnContextMenuButtonClicked(object sender, EventArgs e)
    {
        // The sender is ignored; every item is refreshed, including the one that was clicked.
        foreach (ListItemViewCellModel item in this)
        {
            item.OnPropertyChanged("ListItemData");
        }
    }
}
