/*
 * Handles GET requests whose first path segment is CancelSync by cancelling the current client
 * session and replying 204 No Content.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Communication;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    [Binding(typeof(CancelSyncRequestHandler))]
    internal class CancelSyncRequestHandler : IHttpRequestHandler
    {
        private readonly IClientSessionProvider _clientSessionProvider;

        public CancelSyncRequestHandler(IClientSessionProvider clientSessionProvider)
        {
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");

            _clientSessionProvider = clientSessionProvider;
        }

        public bool CanProcess(IRequestRouteData routeData)
        {
            // Unlike BetaLegacyRequestHandler, this method does not check routeData for null.
            return routeData.HttpMethod == HttpMethod.Get && routeData.UrlPathSegments.HasSegment(0, "CancelSync");
        }

        public void ProcessRequest(IRequestRouteData routeData, IHttpRequest request, IHttpResponse response)
        {
            // With caching disabled, a stored reply cannot answer a repeated cancel request in
            // place of this handler.
            response.DisableCaching();

            _clientSessionProvider.CancelCurrentSession();

            response.CreateNoContentResponse();
        }
    }
}
