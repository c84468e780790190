/*
 * Internal handler contract: CanProcess decides from the route data whether a handler takes the
 * request, and ProcessRequestAsync writes the response and can be cancelled.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System.Threading;
    using System.Threading.Tasks;

    interface IHttpRequestHandler
    {
        bool CanProcess(IRequestRouteData routeData);

        Task ProcessRequestAsync(IRequestRouteData routeData, 
            IHttpRequest request, 
            IHttpResponse response, 
            CancellationToken cancellationToken);
    }
}
