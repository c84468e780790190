/*
 * Describes one context menu entry: its id, the parent it belongs to, the command it runs and
 * whether a separator is drawn above it. The display name is looked up from the id once, during
 * construction, through GetNameFromId, and is fixed afterwards.
 */
using System.Windows.Input;
using TordeRia;
using Nfield.Capi.Client.Forms.Resources;

namespace Nfield.Capi.Client.Forms.Models
{
    public class ContextMenuItem
    {
        /// <summary>
        /// Shorthand for the full constructor that shows a separator by default.
        /// </summary>
        public ContextMenuItem(ContextMenuId id, string parentId, ICommand action) : this(id, parentId, action, true) {}

        public ContextMenuItem(ContextMenuId id, string parentId, ICommand action, bool showSeparator)
        {
            // An empty parentId is rejected as well as a null one, so every item is tied to a
            // named parent.
            Ensure.ArgumentNotNullOrEmptyString(parentId, nameof(parentId));
            Ensure.ArgumentNotNull(action, nameof(action));

            // Because the name is resolved here, an id with no case in GetNameFromId makes
            // construction throw.
            Name = GetNameFromId(id);
            Id = id;
            Action = action;
            ParentId = parentId;
            ShowSeparator = showSeparator;
        }

        public string ParentId { get; }
        public ContextMenuId Id { get; }
        public string Name { get; }
        public ICommand Action { get; }
        public bool ShowSeparator { get; set; }

        /// <summary>
        /// Maps each id to its menu text. Most cases read a localized resource, CopyTestLink
        /// returns a literal, and any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public static string GetNameFromId(ContextMenuId id)
        {
            switch (id)
            {
                case ContextMenuId.StartTest:
                    return StringResources.menu_three_dots_test;

                case ContextMenuId.ShowInstructions:
                    return StringResources.menu_three_dots_instructions;

                case ContextMenuId.ShowInstructionsImage:
                    return StringResources.menu_three_dots_instructions_image;

                case ContextMenuId.EditSamplingPoint:
                    return StringResources.menu_three_dots_edit;

                case ContextMenuId.SetSamplingPointResponseCode:
                    return StringResources.menu_three_dots_response;

                case ContextMenuId.CopyTestLink:
                    return "Copy Test Link";

                default:
                    throw new System.ArgumentOutOfRangeException($"ContextMenuId out of range: {id}");
            }
        }
    }
}
