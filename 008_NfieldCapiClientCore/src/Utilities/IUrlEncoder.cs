/*
 * Contract for URL-encoding a single string value.
 */
namespace Nfield.Capi.Client.Core.Utilities
{
    public interface IUrlEncoder
    {
        string Encode(string valueToEncode);
    }
}
