/*
 * Describes one entry of a context menu: an identifier, the id of the item it belongs to, a
 * command to run and a separator flag. The display name is not passed in but looked up from the
 * identifier through GetNameFromId, so every identifier used must have a case in that switch.
 */
using System.Windows.Input;

using TordeRia;

using R = Nfield.Capi.Client.Maui.App.Resources.StringResources;

namespace Nfield.Capi.Client.Maui.Models;

public class ContextMenuItem
{
    public string ParentId { get; }

    public ContextMenuId Id { get; }

    public string Name { get; }

    public ICommand Action { get; }

    public bool ShowSeparator { get; set; }

    /// <summary>
    /// Shows the separator by default.
    /// </summary>
    public ContextMenuItem(ContextMenuId id, string parentId, ICommand action)
        : this(id, parentId, action, true)
    {
    }

    public ContextMenuItem(ContextMenuId id, string parentId, ICommand action, bool showSeparator)
    {
        // Both arguments are checked before any property is assigned.
        Ensure.ArgumentNotNullOrEmptyString(parentId, nameof(parentId));
        Ensure.ArgumentNotNull(action, nameof(action));

        // An identifier with no case in GetNameFromId throws here, during construction.
        Name = GetNameFromId(id);
        Id = id;
        Action = action;
        ParentId = parentId;
        ShowSeparator = showSeparator;
    }

    /// <summary>
    /// Maps each identifier to its display text, mostly from string resources; CopyTestLink uses a
    /// literal text instead, and any other value throws ArgumentOutOfRangeException.
    /// </summary>
    public static string GetNameFromId(ContextMenuId id) => id switch
    {
        ContextMenuId.StartTest => R.menu_three_dots_test,
        ContextMenuId.ShowInstructions => R.menu_three_dots_instructions,
        ContextMenuId.ShowInstructionsImage => R.menu_three_dots_instructions_image,
        ContextMenuId.EditSamplingPoint => R.menu_three_dots_edit,
        ContextMenuId.SetSamplingPointResponseCode => R.menu_three_dots_response,
        ContextMenuId.ShowContactHistory => R.address_contact_history_title,
        ContextMenuId.CopyTestLink => "Copy Test Link",
        _ => throw new ArgumentOutOfRangeException("ContextMenuId out of range: " + id)
    };
}
