namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System.Net;

    /// <summary>
    /// Represents HTTP-specific information about an individual HTTP request.
    /// </summary>
    internal class HttpContext
    {
        /// <summary>
        /// Both wrappers are built eagerly, so handlers only ever see the IHttpRequest and
        /// IHttpResponse abstractions, never the listener types.
        /// </summary>
        public HttpContext(HttpListenerContext listenerContext)
        {
             Request = new HttpListenerRequestWrapper(listenerContext.Request);
             Response = new HttpListenerResponseWrapper(listenerContext.Response);
        }

        /// <summary>
        /// Original request.
        /// </summary>
        public IHttpRequest Request { get; private set; }

        /// <summary>
        /// Resulting response.
        /// </summary>
        public IHttpResponse Response { get; private set; }
    }
}
