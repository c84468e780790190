/*
 * CanProcess judges route data alone; ProcessRequest also gets the request and the response to
 * write.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    internal interface IHttpRequestHandler
    {
        bool CanProcess( IRequestRouteData routeData );
        void ProcessRequest( IRequestRouteData routeData, IHttpRequest request, IHttpResponse response );
    }
}
