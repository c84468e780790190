using System.Diagnostics.CodeAnalysis;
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
        /// Cookie store refresh defaults to true when the caller does not pass a value.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        public IWebClient Create(string baseAddress, string userAgent, string capiClientVersion, bool refreshCookieStore = true)
        {
            // These keys must match the constructor parameter names of the resolved IWebClient,
            // because arguments are injected by name.
            var parameters = new System.Collections.Generic.Dictionary<string, object>
            {
                { "baseUri", baseAddress },
                { "userAgent", userAgent },
                { "capiClientVersion", capiClientVersion},
                {"refreshCookieStore",refreshCookieStore }
            };

            return _dependencyResolver.ResolveWithInjectedArguments<IWebClient>(parameters);
        }
    }
}
