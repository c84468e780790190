namespace Nfield.Capi.Client.Forms.Models
{
    public enum ExpandableType
    {
        SimpleItem,
        FullItem
    }
}
