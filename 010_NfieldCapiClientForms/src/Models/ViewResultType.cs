/*
 * Tells whether a view result is a success or an error.
 */
namespace Nfield.Capi.Client.Forms.Models
{
    public enum ViewResultType
    {
        Success,
        Error
    }
}
