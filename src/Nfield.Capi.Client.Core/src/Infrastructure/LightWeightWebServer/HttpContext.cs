/*
 * Pairs an HttpListener request and response, each wrapped in the IHttpRequest and IHttpResponse
 * adapters, so handlers work against the interfaces and not the listener types.
 */
using System.Net;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    internal class HttpContext
    {
        public HttpContext(HttpListenerContext listenerContext)
        {
            this.Request = new HttpListenerRequestWrapper(listenerContext.Request);
            this.Response = new HttpListenerResponseWrapper(listenerContext.Response);
        }

        public IHttpRequest Request { get; private set; }

        public IHttpResponse Response { get; private set; }
    }
}
