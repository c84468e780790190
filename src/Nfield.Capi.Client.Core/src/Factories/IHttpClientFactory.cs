/*
 * Lets code obtain HttpClient instances without constructing them directly.
 */
using System.Net.Http;

namespace Nfield.Capi.Client.Core.Factories
{
    public interface IHttpClientFactory
    {
        HttpClient CreateHttpClient();
    }
}
