/*
 * Builds one node of a tree whose nodes are indented by a computed size and whose expandable nodes
 * switch between collapsed and expanded images. Shorter constructors pass null images and counts
 * and isPreselected false to the full one, which sets the shared fields and then the type-specific
 * ones in a switch. For expandable nodes isPreselected sets the expanded state, while for
 * selectable ones it sets the selection. Children is an observable collection, so a view bound to
 * it sees child nodes being added or removed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TordeRia;
// The old tree takes the node types of the current one (Expandable, Selectable).
using TreeNodeOldType = Nfield.Capi.Client.Maui.Models.TreeNodeType;

namespace Nfield.Capi.Client.Maui.Models
{
    public class TreeNodeOldItem
    {
        /// <summary>
        /// Creates a node without id, images or counts; ImageCurrent is null for such a node
        /// because both images are null.
        /// </summary>
        public TreeNodeOldItem(TreeNodeOldType type,
                            string title,
                            int level,
                            double indentationDefaultSize,
                            IList<string> parentsIds,
                            bool isSelectionOptional,
                            Color textColor,
                            Color textSelectedColor
                            )
                            : 
                            this(type,
                            title,
                            level,
                            indentationDefaultSize,
                            parentsIds,
                            isSelectionOptional,
                            textColor,
                            textSelectedColor,
                            null, 
                            null,
                            null, 
                            null, 
                            null,
                            false
                            )
        {
        }

        /// <summary>
        /// Adds only the id, which expandable nodes discard anyway.
        /// </summary>
        public TreeNodeOldItem(TreeNodeOldType type,
                            string title,
                            int level,
                            double indentationDefaultSize,
                            IList<string> parentsIds,
                            bool isSelectionOptional,
                            Color textColor,
                            Color textSelectedColor,
                            string id)
                            : 
                            this(type,
                            title,
                            level,
                            indentationDefaultSize,
                            parentsIds,
                            isSelectionOptional,
                            textColor,
                            textSelectedColor,
                            id, 
                            null, 
                            null, 
                            null, 
                            null,
                            false
                            )
        {
        }

        /// <summary>
        /// Adds the id and counts but still no images, so ImageCurrent stays null.
        /// </summary>
        public TreeNodeOldItem(TreeNodeOldType type,
                            string title,
                            int level,
                            double indentationDefaultSize,
                            IList<string> parentsIds,
                            bool isSelectionOptional,
                            Color textColor,
                            Color textSelectedColor,
                            string id,
                            string success,
                            string remaining)
                            : 
                            this(type,
                            title,
                            level,
                            indentationDefaultSize,
                            parentsIds,
                            isSelectionOptional,
                            textColor,
                            textSelectedColor,
                            id, 
                            null, 
                            null, 
                            success, 
                            remaining,
                            false
                            )
        {
        }

        public TreeNodeOldItem(TreeNodeOldType type,
                            string title,
                            int level,
                            double indentationDefaultSize,
                            IList<string> parentsIds,
                            bool isSelectionOptional,
                            Color textColor,
                            Color textSelectedColor,
                            string id,
                            ImageSource imageCollapsed,
                            ImageSource imageExpanded,
                            string success,
                            string remaining,
                            bool isPreselected)
        {
            Ensure.ArgumentNotNull(type, nameof(type));

            Level = level;
            // Indentation grows linearly with depth, e.g. level 3 with a default size of 20 gives
            // 60.
            Indentation = (level * indentationDefaultSize);
            ParentsIds = parentsIds;
            TextColor = textColor;
            TextSelectedColor = textSelectedColor;
            // A type matching neither case leaves Id and Title null and IsExpandable false.
            switch (type)
            {
                case TreeNodeOldType.Expandable:
                    IsExpandable = true;
                    Id = string.Empty;
                    // Expandable nodes never set Selected here, so it stays false unless assigned
                    // through the property.
                    Expanded = isPreselected;
                    // Mandatory groups are marked with a leading asterisk, e.g. a required Region
                    // becomes * Region.
                    Title = isSelectionOptional ? title : "* " + title;
                    ImageCollapsed = imageCollapsed;
                    ImageExpanded = imageExpanded;
                    IsSelectionOptional = isSelectionOptional;
                    break;

                case TreeNodeOldType.Selectable:
                    Id = id;
                    IsExpandable = false;
                    // Selectable nodes always start expanded; they never receive images, so
                    // ImageCurrent is null for them.
                    Expanded = true;
                    Title = title;
                    SuccessfulCount = success;
                    RemainingCount = remaining;
                    Selected = isPreselected;
                    break;
            }

            // Created for both types, so Children is never null.
            Children = new ObservableCollection<TreeNodeOldItem>();
        }

        public string Id { get; }
        public string Title { get; }
        public bool Selected { get; set; }
        public bool Expanded { get; set; }
        /// <summary>
        /// Only a selectable node that is selected uses TextSelectedColor; expandable nodes keep
        /// TextColor whatever Selected holds.
        /// </summary>
        public Color TextCurrentColor => IsExpandable || !Selected ? TextColor : TextSelectedColor;
        public Color TextColor { get; set; }
        public Color TextSelectedColor { get; set; }
        public IList<string> ParentsIds { get; }
        public ObservableCollection<TreeNodeOldItem> Children { get; private set; }
        public int Level { get; }
        /// <summary>
        /// Settable, so the offset can be changed after construction while Level stays fixed.
        /// </summary>
        public double Indentation { get; set;}
        public bool IsExpandable { get; }
        public ImageSource ImageCollapsed { get; }
        public ImageSource ImageExpanded { get; }
        /// <summary>
        /// Chooses the image from the current Expanded flag, so toggling Expanded switches the
        /// image on the next read.
        /// </summary>
        public ImageSource ImageCurrent => Expanded ? ImageExpanded : ImageCollapsed;
        public string SuccessfulCount { get; }
        public string RemainingCount { get; }
        /// <summary>
        /// Always false for selectable nodes, since only the expandable branch assigns it.
        /// </summary>
        public bool IsSelectionOptional { get; }
    }
}
