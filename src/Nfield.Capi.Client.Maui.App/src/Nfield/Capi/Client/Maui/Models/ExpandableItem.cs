using System.Collections.Generic;

namespace Nfield.Capi.Client.Maui.Models
{
    /// <summary>
    /// Base for list entries that have an expandable area below the title.
    /// </summary>
    public class ExpandableItem
    {
        /// <summary>
        /// The expandable item title.
        /// </summary>
        public string ExpandableAreaTitle { get; set; }

        /// <summary>
        /// The expandable item expandable area items: title, description, image.
        /// </summary>
        public IList<ListExpandableAreaItem> ExpandableAreaItems { get; internal set; }

        /// <summary>
        /// The expandable item type.
        /// </summary>
        public ExpandableType ExpandableAreaType { get; set; }
        
        /// <summary>
        /// The flag used to mark an expandable item as expanded or not.
        /// </summary>
        public bool ExpandableAreaExpanded { get; set; }

        /// <summary>
        /// The maximum number of lines for the ExpandableAreaTitle to display.
        /// It is used to shorten the title by limiting the maximum number the lines.
        /// </summary>
        public int TextMaxLines { get; set; } = (int)Application.Current.Resources["MaxLinesStart"];
        
        /// <summary>
        /// The caret image, e.g. ">". This caret image is displayed next to the title.
        /// The same one is used for all the expandable areas (under one ListView item).
        /// </summary>
        public ImageSource ExpandableButtonImage { get; set; } = ImageSource.FromFile("ic_listitem_expand.png");
    }

}
