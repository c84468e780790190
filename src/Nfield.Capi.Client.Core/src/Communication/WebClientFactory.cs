/*
 * Creates web clients through the dependency resolver, passing the base address, the HttpClient
 * and a cookie-store flag as named constructor arguments.
 */
using System.Net.Http;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Communication
{
    [Binding(typeof(IWebClientFactory), Behavior = BindingBehavior.Singleton)]
    public class WebClientFactory : IWebClientFactory
    {
        private readonly IDependencyResolver _dependencyResolver;

        public WebClientFactory(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            _dependencyResolver = dependencyResolver;
        }

        /// <summary>
        /// Defaults refreshCookieStore to true.
        /// </summary>
        public IWebClient Create(string baseAddress, HttpClient httpClient)
        {
            return Create(baseAddress, httpClient, true);
        }

        public IWebClient Create(string baseAddress, HttpClient httpClient, bool refreshCookieStore)
        {
            // Arguments are handed to the resolver by name, under the keys baseUri, httpClient and
            // refreshCookieStore.
            var parameters = new System.Collections.Generic.Dictionary<string, object>
            {
                { "baseUri", baseAddress },
                { "httpClient", httpClient },
                { "refreshCookieStore", refreshCookieStore }
            };

            return _dependencyResolver.ResolveWithInjectedArguments<IWebClient>(parameters);
        }
    }
}
