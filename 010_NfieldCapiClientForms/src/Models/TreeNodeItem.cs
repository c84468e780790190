/*
 * Builds one node of a selection tree: expandable nodes group choices, and selectable nodes are
 * choices with successful and remaining counts. Shorter constructors pass nulls and isPreselected
 * false to the full one, which sets the shared fields and then the type-specific ones in a switch.
 * Expandable titles gain a box-drawing prefix that grows by one character for every two levels.
 * Computed properties pick the value text and the colors for the view from Selected, IsExpandable
 * and IsSelectionOptional.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.Models
{
    public class TreeNodeItem
    {
        /// <summary>
        /// IndentationDown starts every prefix, and IndentationRight is appended once for each
        /// extra indentation step.
        /// </summary>
        private const string IndentationDown = "└";
        private const string IndentationRight = "┴";

        /// <summary>
        /// Creates a node with no id, variable id or counts that is not preselected; an expandable
        /// node still gets an empty Id.
        /// </summary>
        public TreeNodeItem(TreeNodeType type,
                            string title,
                            int level,
                            IList<string> parentsIds,
                            bool isSelectionOptional,
                            Color colorVariable,
                            Color colorText,
                            Color colorHighlight,
                            Color colorMandatoryText,
                            string mandatoryValue)
                            : 
                            this(
                                type,
                                title,
                                level,
                                parentsIds,
                                isSelectionOptional,
                                colorVariable,
                                colorText,
                                colorHighlight,
                                colorMandatoryText,
                                mandatoryValue,
                                null,
                                null,
                                null,
                                null,
                                false
                            )
        {
        }

        /// <summary>
        /// Adds the id and variable id, leaving the counts null.
        /// </summary>
        public TreeNodeItem(TreeNodeType type,
                            string title,
                            int level,
                            IList<string> parentsIds,
                            bool isSelectionOptional,
                            Color colorVariable,
                            Color colorText,
                            Color colorHighlight,
                            Color colorMandatoryText,
                            string mandatoryValue,
                            string id,
                            string variableId)
                            : 
                            this(
                                type,
                                title,
                                level,
                                parentsIds,
                                isSelectionOptional,
                                colorVariable,
                                colorText,
                                colorHighlight,
                                colorMandatoryText,
                                mandatoryValue,
                                id,
                                variableId,
                                null,
                                null,
                                false
                            )
        {
        }

        /// <summary>
        /// Adds the successful and remaining counts, still not preselected.
        /// </summary>
        public TreeNodeItem(TreeNodeType type,
                            string title,
                            int level,
                            IList<string> parentsIds,
                            bool isSelectionOptional,
                            Color colorVariable,
                            Color colorText,
                            Color colorHighlight,
                            Color colorMandatoryText,
                            string mandatoryValue,
                            string id,
                            string variableId,
                            string success,
                            string remaining)
                            : 
                            this(
                                type,
                                title,
                                level,
                                parentsIds,
                                isSelectionOptional,
                                colorVariable,
                                colorText,
                                colorHighlight,
                                colorMandatoryText,
                                mandatoryValue,
                                id,
                                variableId,
                                success,
                                remaining,
                                false
                            )
        {
        }

        public TreeNodeItem(TreeNodeType type,
                            string title,
                            int level,
                            IList<string> parentsIds,
                            bool isSelectionOptional,
                            Color colorVariable,
                            Color colorText,
                            Color colorHighlight,
                            Color colorMandatoryText,
                            string mandatoryValue,
                            string id,
                            string variableId,
                            string success,
                            string remaining,
                            bool isPreselected)
        {
            TordeRia.Ensure.ArgumentNotNull(type, nameof(type));

            Level = level;
            ParentsIds = parentsIds;
            ColorTextVariable = colorVariable;
            ColorText = colorText;
            ColorHighlight = colorHighlight;
            ColorMandatoryText = colorMandatoryText;
            MandatoryValue = mandatoryValue;

            switch (type)
            {
                case TreeNodeType.Expandable:
                    // Two levels make one indentation step, rounding down, e.g. levels 0 and 1
                    // give 0, levels 2 and 3 give 1, and level 4 gives 2.
                    var indentationLinesCount = level > 0 ? (level / 2) : 0;
                    var indentationString = IndentationDown;
                    // The loop starts at 1 because the first step is already IndentationDown, so 3
                    // steps give └┴┴.
                    for (int i = 1; i < indentationLinesCount; i++)
                    {
                        indentationString += IndentationRight;
                    }
                    IsExpandable = true;
                    // Expandable nodes ignore the id argument and get an empty Id.
                    Id = string.Empty;
                    VariableId = variableId;
                    Selected = isPreselected;
                    // A node at level 4 titled Region shows as └┴ Region; below level 2 the title
                    // is kept exactly as given.
                    Title = indentationLinesCount == 0 ? title : (indentationString + " " + title);
                    IsSelectionOptional = isSelectionOptional;
                    break;

                // Selectable titles are never indented, and IsSelectionOptional stays false for
                // them.
                case TreeNodeType.Selectable:
                    Id = id;
                    VariableId = variableId;
                    IsExpandable = false;
                    Title = title;
                    SuccessfulCount = success;
                    RemainingCount = remaining;
                    Selected = isPreselected;
                    break;
            }

            // Children is created for every type, so it is never null after construction; a type
            // matching neither case leaves Id, Title and VariableId null.
            Children = new List<TreeNodeItem>();
        }

        public string Id { get; set; }
        public string VariableId { get; }
        public string Title { get;  }
        /// <summary>
        /// Starts from isPreselected for both types; the setter lets it change after construction.
        /// </summary>
        public bool Selected { get; set; }
        /// <summary>
        /// Only an expandable node that is selected counts as cancelable.
        /// </summary>
        public bool IsCancelable => IsExpandable && Selected;
        public string SelectedValue { get; set; }
        /// <summary>
        /// Three cases: a cancelable node shows SelectedValue, an unselected mandatory expandable
        /// node shows MandatoryValue, and anything else, including every selectable node, shows an
        /// empty string.
        /// </summary>
        public string ValueText => IsCancelable ? SelectedValue : (!IsSelectionOptional && IsExpandable)  ? MandatoryValue : string.Empty;
        public string MandatoryValue { get; set;}
        /// <summary>
        /// Unselected nodes use the mandatory text color for the value and the plain text color for
        /// the counts; selected nodes use the highlight color for both.
        /// </summary>
        public Color TextValueColor => !Selected ? ColorMandatoryText : ColorHighlight;
        /// <summary>
        /// Expandable nodes draw their title in the variable color, selectable ones in the plain
        /// text color.
        /// </summary>
        public Color TextTittleColor => !IsExpandable ? ColorText : ColorTextVariable;
        public Color TextCountColor => !Selected ? ColorText : ColorHighlight;
        /// <summary>
        /// Hex form of the highlight color for views that take a color string.
        /// </summary>
        public string TintColor => ColorHighlight.ToHex();
        public Color ColorTextVariable { get; set; }
        public Color ColorText { get; set; }
        public Color ColorHighlight { get; set; }
        public Color ColorMandatoryText { get; set; }
        public IList<string> ParentsIds { get; }
        public IList<TreeNodeItem> Children { get; private set; }
        public int Level { get; }
        public bool IsExpandable { get; }
        public string SuccessfulCount { get; set; }
        public string RemainingCount { get; set; }
        public bool IsSelectionOptional { get; }
        public bool IsLastItem { get; set; }
        /// <summary>
        /// Negated IsLastItem for bindings that need the opposite flag.
        /// </summary>
        public bool IsNotLastItem => !IsLastItem;
    }
}
