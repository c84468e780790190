/*
 * The factory is bound as a singleton but still builds a new HttpClient on every call, and keeps
 * no reference to it.
 */
using System.Net.Http;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Factories
{
    [Binding(typeof(IHttpClientFactory), Behavior = BindingBehavior.Singleton)]
    public class HttpClientFactory : IHttpClientFactory
    {
        public HttpClient CreateHttpClient()
        {
            return new HttpClient();
        }
    }
}
