/*
 * Has the same two members as TreeNodeOldType, in the same order.
 */
namespace Nfield.Capi.Client.Forms.Models
{
    public enum TreeNodeType
    {
        Expandable,
        Selectable
    }
}
