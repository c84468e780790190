/*
 * Separates tree nodes that expand from nodes that are selected.
 */
namespace Nfield.Capi.Client.Forms.Models
{
    public enum TreeNodeOldType
    {
        Expandable,
        Selectable
    }
}
