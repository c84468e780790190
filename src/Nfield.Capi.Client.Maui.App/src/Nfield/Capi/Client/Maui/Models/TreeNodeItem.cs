/*
 * A node in a selection tree shown as a list, of two kinds: expandable nodes that group a variable
 * and selectable leaf nodes with an id and counts. All constructors pass into the longest one,
 * which stores level, parent ids and colours and then fills the kind-specific members. The
 * computed properties then choose display text and colours from the kind, the Selected flag and
 * whether a selection is optional. Children always starts as an empty list for the caller to fill.
 */
using TordeRia;

namespace Nfield.Capi.Client.Maui.Models;

public class TreeNodeItem
{
    private const string IndentationDown = "└";

    private const string IndentationRight = "┴";

    /// <summary>
    /// Shortest form: no id, variable id or counts, and not preselected.
    /// </summary>
    public TreeNodeItem(TreeNodeType type, string title, int level, IList<string> parentsIds, bool isSelectionOptional, Color colorVariable, Color colorText, Color colorHighlight, Color colorMandatoryText, string mandatoryValue)
        : this(type, title, level, parentsIds, isSelectionOptional, colorVariable, colorText, colorHighlight, colorMandatoryText, mandatoryValue, null, null, null, null, false)
    {
    }

    public TreeNodeItem(TreeNodeType type, string title, int level, IList<string> parentsIds, bool isSelectionOptional, Color colorVariable, Color colorText, Color colorHighlight, Color colorMandatoryText, string mandatoryValue, string id, string variableId)
        : this(type, title, level, parentsIds, isSelectionOptional, colorVariable, colorText, colorHighlight, colorMandatoryText, mandatoryValue, id, variableId, null, null, false)
    {
    }

    public TreeNodeItem(TreeNodeType type, string title, int level, IList<string> parentsIds, bool isSelectionOptional, Color colorVariable, Color colorText, Color colorHighlight, Color colorMandatoryText, string mandatoryValue, string id, string variableId, string success, string remaining)
        : this(type, title, level, parentsIds, isSelectionOptional, colorVariable, colorText, colorHighlight, colorMandatoryText, mandatoryValue, id, variableId, success, remaining, false)
    {
    }

    /// <summary>
    /// Any type other than the two handled cases leaves Id, VariableId and Title unset and
    /// IsExpandable false.
    /// </summary>
    public TreeNodeItem(TreeNodeType type, string title, int level, IList<string> parentsIds, bool isSelectionOptional, Color colorVariable, Color colorText, Color colorHighlight, Color colorMandatoryText, string mandatoryValue, string id, string variableId, string success, string remaining, bool isPreselected)
    {
        Ensure.ArgumentNotNull(type, "type");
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
                {
                    // Indent depth is half the level, rounded down: level 6 gives 3, producing
                    // "└┴┴" before the title; level 2 gives "└", and levels 0 and 1 leave the
                    // title bare.
                    int num = ((level > 0) ? (level / 2) : 0);
                    string text = "└";
                    for (int i = 1; i < num; i++)
                    {
                        text += "┴";
                    }
                    IsExpandable = true;
                    // Expandable nodes get an empty Id and ignore the id, success and remaining
                    // arguments.
                    Id = string.Empty;
                    VariableId = variableId;
                    Selected = isPreselected;
                    Title = ((num == 0) ? title : (text + " " + title));
                    IsSelectionOptional = isSelectionOptional;
                    break;
                }
            case TreeNodeType.Selectable:
                // Leaf nodes keep the title unindented and never set IsSelectionOptional, which
                // stays false.
                Id = id;
                VariableId = variableId;
                IsExpandable = false;
                Title = title;
                SuccessfulCount = success;
                RemainingCount = remaining;
                Selected = isPreselected;
                break;
        }
        Children = new List<TreeNodeItem>();
    }

    public string Id { get; set; }

    public string VariableId { get; }

    public string Title { get; }

    public bool Selected { get; set; }

    public bool IsCancelable => IsExpandable && Selected;

    public string SelectedValue { get; set; }

    /// <summary>
    /// Shows the chosen value once an expandable node is selected, the mandatory marker for an
    /// unselected expandable node whose selection is required, and an empty string otherwise,
    /// including for every leaf.
    /// </summary>
    public string ValueText => IsCancelable ? SelectedValue : ((!IsSelectionOptional && IsExpandable) ? MandatoryValue : string.Empty);

    public string MandatoryValue { get; set; }

    /// <summary>
    /// Selected nodes use the highlight colour for their value; others use the mandatory colour.
    /// </summary>
    public Color TextValueColor => Selected ? ColorHighlight : ColorMandatoryText;

    public Color TextTittleColor => IsExpandable ? ColorTextVariable : ColorText;

    /// <summary>
    /// Counts turn to the highlight colour when the node is selected.
    /// </summary>
    public Color TextCountColor => Selected ? ColorHighlight : ColorText;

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

    /// <summary>
    /// Set by the caller; IsNotLastItem is always its inverse.
    /// </summary>
    public bool IsLastItem { get; set; }

    public bool IsNotLastItem => !IsLastItem;
}
