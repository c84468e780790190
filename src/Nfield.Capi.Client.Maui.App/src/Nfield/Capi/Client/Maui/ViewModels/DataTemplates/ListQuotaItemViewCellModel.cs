/*
 * Wraps one quota tree node for a list cell; the node must be non-null at construction, and every
 * ListItemData assignment raises a change notification, even for the same node.
 */
using Nfield.Capi.Client.Maui.Models;
using TordeRia;

namespace Nfield.Capi.Client.Maui.ViewModels.DataTemplates
{
    public class ListQuotaItemViewCellModel : BaseViewModel
    {
        private TreeNodeItem _listItemData;

        public TreeNodeItem ListItemData
        {
            get => _listItemData;
            set
            {
                _listItemData = value;
                OnPropertyChanged(nameof(ListItemData));
            }
        }

        public ListQuotaItemViewCellModel(TreeNodeItem quotaItem)
        {
            Ensure.ArgumentNotNull(quotaItem, nameof(quotaItem));
            ListItemData = quotaItem;
        }
    }
}
