/*
 * Two expandable item kinds: a simple item and a full item.
 */
namespace Nfield.Capi.Client.Maui.Models
{
    public enum ExpandableType
    {
        SimpleItem,
        FullItem
    }
}
