/*
 * Helpers for expandable list items. RenderExpandableArea lays out an item's area entries in a
 * two-column grid and returns the height the area needs. RefreshExpandableStatus flips the
 * expanded state along with its icon and line limit. All sizes and line counts come from
 * application resources.
 */
using System.Linq;
using TordeRia;
using Nfield.Capi.Client.Maui.Models;

namespace Nfield.Capi.Client.Maui.ViewModels.SharedContent
{
    public static class ExpandableModelUtils
    {
        /// <summary>
        /// Returns 0 and adds nothing when the item isn't an ExpandableItem or the grid already has
        /// children, so a grid is filled only once.
        /// </summary>
        public static double RenderExpandableArea(Grid expandableAreaGridItems, dynamic expandableItem)
        {
            Ensure.ArgumentNotNull(expandableAreaGridItems, nameof(expandableAreaGridItems));
            Ensure.ArgumentNotNull(expandableItem, nameof(expandableItem));

            var expandableAreaHeight = 0.0;
            if (expandableItem is ExpandableItem item && !expandableAreaGridItems.Children.Any())
            {
                var rowTracking = 0;
                var currentIteration = 0;
                var currentRow = 0;
                var currentColumn = 0;
                double gridListHeight = 0;
                foreach (var itemExpandable in item.ExpandableAreaItems)
                {
                    var x = new Views.DataTemplates.ExpandableAreaItemContentView(itemExpandable);
                    // The cell height depends only on the area type, so each pass assigns the same
                    // value and the last one is reused below.
                    gridListHeight = item.ExpandableAreaType.Equals(ExpandableType.SimpleItem)
                        ? (double) Application.Current.Resources["ExpandableSimpleItemListHeight"]
                        : (double) Application.Current.Resources["ExpandableFullItemListHeight"];
                    x.HeightRequest = gridListHeight;

                    Grid.SetRow(x, currentRow);
                    Grid.SetColumn(x, currentColumn);
                    // Records the row of the item just placed, because currentRow is advanced to
                    // the next slot before the loop ends.
                    rowTracking = currentRow;

                    (currentRow, currentColumn) = CalculateNextPosition(++currentIteration);
                    expandableAreaGridItems.Children.Add(x);
                }

                // With 3 entries the positions are (0,0), (0,1) and (1,0), so rowTracking is 1 and
                // the height is 2 cell heights plus the title. With no entries only the title
                // height remains, since gridListHeight stays 0.
                expandableAreaHeight = (gridListHeight * (rowTracking + 1)) + (double) Application.Current.Resources["ExpandableTitleHeight"];
            }

            return expandableAreaHeight;
        }

        /// <summary>
        /// Returns the same item after the toggle, or null when the argument isn't an
        /// ExpandableItem.
        /// </summary>
        public static dynamic RefreshExpandableStatus(dynamic expandableItem)
        {
            Ensure.ArgumentNotNull(expandableItem, nameof(expandableItem));

            var item = expandableItem as ExpandableItem;
            if (item != null)
            {
                // The flag is flipped first, so the image and line limit below match the new
                // state.
                item.ExpandableAreaExpanded = !item.ExpandableAreaExpanded;

                if (item.ExpandableAreaExpanded)
                {
                    item.ExpandableButtonImage = ImageSource.FromFile("ic_listitem_contract.png");
                    item.TextMaxLines = (int) Application.Current.Resources["AllMaxLines"];
                }
                else
                {
                    item.ExpandableButtonImage = ImageSource.FromFile("ic_listitem_expand.png");
                    item.TextMaxLines = (int) Application.Current.Resources["MaxLinesStart"];
                }
            }

            return item;
        }

        private static (int RowNumber, int Column) CalculateNextPosition(int iteration)
        {
            // Fills left to right, two per row: iteration 0 gives (0,0), 1 gives (0,1), 2 gives
            // (1,0), 3 gives (1,1).
            return (iteration / 2, iteration % 2);
        }
    }
}
