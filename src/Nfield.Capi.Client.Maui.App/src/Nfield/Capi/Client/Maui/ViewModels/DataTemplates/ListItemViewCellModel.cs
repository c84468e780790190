/*
 * Wraps one ListItem for a list cell. It exposes the item and a last-item flag for binding, and
 * holds command slots filled by the owner. It raises OnElementClickedToShow on request, builds the
 * context menu views once into a given layout, and toggles the item's expanded flag.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.Views.DataTemplates;
using TordeRia;

namespace Nfield.Capi.Client.Maui.ViewModels.DataTemplates
{
    public class ListItemViewCellModel : BaseViewModel
    {
        private ListItem _listItemData;
        private bool _isLastItem;

        public event EventHandler OnElementClickedToShow;

        public bool IsLastItem
        {
            get => _isLastItem;
            set
            {
                _isLastItem = value;
                OnPropertyChanged(nameof(IsLastItem));
            }
        }

        public ListItem ListItemData
        {
            get => _listItemData;
            set
            {
                _listItemData = value;
                OnPropertyChanged(nameof(ListItemData));
            }
        }

        /// <summary>
        /// Not assigned here; these stay null until the owner sets them.
        /// </summary>
        public ICommand MainActionButtonTapped { get; set; }

        public ICommand ContextMenuTapped { get; set; }
        public ICommand ExpandButtonTapped { get; set; }

        public ListItemViewCellModel(ListItem listItem)
        {
            Ensure.ArgumentNotNull(listItem, nameof(listItem));
            ListItemData = listItem;
        }

        public void NotifyItemHasBeenClickedToShow()
        {
            OnElementClickedToShow?.Invoke(this, EventArgs.Empty);
        }

        public void RenderContextMenu(StackLayout contextMenuItems, IAppCenterEventTraker appCenterEventTraker)
        {
            Ensure.ArgumentNotNull(contextMenuItems, nameof(contextMenuItems));
            // A layout that already has children is left alone, so the menu is built once and
            // later changes to ContextMenuItems do not show in it.
            if (contextMenuItems.Children.Any())
            {
                return;
            }
            foreach (var contextMenuItem in ListItemData.ContextMenuItems)
            {
                var contextMenuItemContentView = new ContextMenuItemContentView(contextMenuItem, appCenterEventTraker);
                contextMenuItems.Children.Add(contextMenuItemContentView.Content);
            }
        }

        public void RefreshMenuStatus()
        {
            // The flag is flipped on the same object, then reassigning it raises the ListItemData
            // notification so bindings re-read it.
            var item = ListItemData;
            item.ContextMenuExpanded = !ListItemData.ContextMenuExpanded;
            ListItemData = item;
        }
    }
}
