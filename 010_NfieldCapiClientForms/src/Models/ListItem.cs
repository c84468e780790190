/*
 * Holds the data one list row shows: texts, an image, enable flags and optional context menu
 * entries, on top of the expandable-area fields it inherits.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.Models
{
    public class ListItem : ExpandableItem
    {
        public string Id { get; set; }

        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string WarningText { get; set; }
        public string Description { get; set; }
        public string Description2ndLine { get; set; }
        public string MainActionButtonText { get; set; }
        public ImageSource Image { get; set; }

        /// <summary>
        /// False both when no list is set and when the list is empty.
        /// </summary>
        public bool ContextMenuEnabled => ContextMenuItems != null && ContextMenuItems.Any();

        public IList<ContextMenuItem> ContextMenuItems { get; internal set; }

        public bool ContextMenuExpanded { get; set; }

        public bool IsEnabled { get; set; } = true;

        public bool MainActionButtonEnabled { get; set; } = true;

        /// <summary>
        /// Read from the application's DefaultTintColor resource when the item is created, so
        /// Application.Current must exist and hold a Color under that key.
        /// </summary>
        public string ImageTintColor { get; set; } = ((Color) Application.Current.Resources["DefaultTintColor"]).ToHex();
    }
}
