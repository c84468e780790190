/*
 * Adapts an HttpListenerRequest to IHttpRequest. Each property passes straight through to the
 * wrapped request without copying or caching, so reads always reflect the listener request's
 * current state.
 */
using System.Collections.Specialized;
using System.Net;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    public class HttpListenerRequestWrapper : IHttpRequest
    {
        private readonly HttpListenerRequest _listenerRequest;

        /// <summary>
        /// No null check is made, so a null request only fails when a property is first read.
        /// </summary>
        public HttpListenerRequestWrapper(HttpListenerRequest listenerRequest)
        {
            _listenerRequest = listenerRequest;
        }

        public System.Uri Url
        {
            get
            {
                return _listenerRequest.Url;
            }
        }

        public string HttpMethod
        {
            get
            {
                return _listenerRequest.HttpMethod;
            }
        }

        public bool HasEntityBody
        {
            get
            {
                return _listenerRequest.HasEntityBody;
            }
        }

        /// <summary>
        /// The stream can be consumed only once: BodyAsString reads it to the end and disposes it
        /// through its StreamReader.
        /// </summary>
        public System.IO.Stream InputStream
        {
            get
            {
                return _listenerRequest.InputStream;
            }
        }

        public NameValueCollection Headers
        {
            get
            {
                return _listenerRequest.Headers;
            }
        }
    }
}
