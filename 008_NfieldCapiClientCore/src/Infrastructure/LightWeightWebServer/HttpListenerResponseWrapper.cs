/*
 * Adapts a System.Net HttpListenerResponse to IHttpResponse so the HttpResponseExtensions methods
 * can set the status, headers, length and body through it. Each property and AddHeader forwards to
 * the wrapped response, and nothing is buffered: writes to OutputStream go straight to the
 * listener response, and the engine closes that stream once the request has been handled.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System.IO;
    using System.Net;
    using System.Text;

    /// <summary>
    /// Wrapper around HttpListenerResponse.
    /// </summary>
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
        /// The byte-array CopyToOutputStream extension assigns the body's byte count here before it
        /// writes any bytes.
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

        public Stream OutputStream
        {
            get
            {
                return _listenerResponse.OutputStream;
            }
        }

        /// <summary>
        /// Set to application/json, to a file's MIME type, or to whatever the interview service
        /// returned, depending on which handler built the response.
        /// </summary>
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
