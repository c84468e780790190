/*
 * Post and Get, with Unsupported for any other request method.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    internal enum HttpMethod
    {
        Post,
        Get,
        Unsupported
    }
}
