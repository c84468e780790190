/*
 * Adapts a System.Net HttpListenerRequest to the IHttpRequest interface so request handlers can
 * work against an abstraction. Every member forwards directly to the wrapped request and nothing
 * is cached.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;

    /// <summary>
    /// Wrapper around HttpListenerRequest.
    /// </summary>
    internal class HttpListenerRequestWrapper : IHttpRequest
    {
        private readonly HttpListenerRequest _listenerRequest;

        /// <summary>
        /// There is no null check here, so a null request only fails when a property is first read.
        /// </summary>
        public HttpListenerRequestWrapper(HttpListenerRequest listenerRequest)
        {
            _listenerRequest = listenerRequest;
        }

        public Uri Url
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
        /// BodyAsString and the interview handler read the body from this stream, and both check
        /// HasEntityBody first.
        /// </summary>
        public Stream InputStream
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
