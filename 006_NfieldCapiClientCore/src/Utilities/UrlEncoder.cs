/*
 * Percent-encodes a string with Android's Uri.Encode so it can be placed in a URL.
 */
namespace Nfield.Capi.Client.Core.Utilities
{
    using TordeRia.DependencyInjection;

    [Binding(typeof(IUrlEncoder))]
    public class UrlEncoder : IUrlEncoder
    {
        public string Encode(string valueToEncode)
        {
            return global::Android.Net.Uri.Encode(valueToEncode);
        }
    }
}
