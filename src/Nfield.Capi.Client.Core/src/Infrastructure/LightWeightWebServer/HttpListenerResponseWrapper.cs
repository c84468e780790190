/*
 * Adapts an HttpListenerResponse to IHttpResponse. Every getter and setter reads or writes the
 * wrapped response directly, so the helpers in HttpResponseExtensions drive the real listener
 * response through this class. Status, content type, length, encoding and headers all reach the
 * client only if they are set before the first write to OutputStream.
 */
using System.Net;
using System.Text;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    internal class HttpListenerResponseWrapper : IHttpResponse
    {
        private readonly HttpListenerResponse _listenerResponse;

        public HttpListenerResponseWrapper(HttpListenerResponse listenerResponse)
        {
            _listenerResponse = listenerResponse;
        }

        public void AddHeader(string header, string value)
        {
            _listenerResponse.AddHeader(header, value);
        }

        /// <summary>
        /// HttpListener needs the length before any body bytes are written; the byte-array
        /// CopyToOutputStream helper sets it immediately before its write.
        /// </summary>
        public long ContentLength64
        {
            get
            {
                return _listenerResponse.ContentLength64;
            }

            set
            {
                _listenerResponse.ContentLength64 = value;
            }
        }

        /// <summary>
        /// The status travels with the headers, which the listener sends on the first body write,
        /// so a later change does not reach the client.
        /// </summary>
        public int StatusCode
        {
            get
            {
                return _listenerResponse.StatusCode;
            }

            set
            {
                _listenerResponse.StatusCode = value;
            }
        }

        public System.IO.Stream OutputStream
        {
            get
            {
                return _listenerResponse.OutputStream;
            }
        }

        public string ContentType
        {
            get
            {
                return _listenerResponse.ContentType;
            }

            set
            {
                _listenerResponse.ContentType = value;
            }
        }

        /// <summary>
        /// The string-writing helpers set this to UTF-8, matching the bytes they actually write.
        /// </summary>
        public Encoding ContentEncoding
        {
            get
            {
                return _listenerResponse.ContentEncoding;
            }

            set
            {
                _listenerResponse.ContentEncoding = value;
            }
        }
    }
}
