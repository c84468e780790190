/*
 * A writable response: status code, headers, content type and encoding, content length and the
 * body stream.
 */
using System;
using System.IO;
using System.Text;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    /// <summary>
    /// Encapsulates an HTTP response
    /// </summary>
    internal interface IHttpResponse
    {
        void AddHeader( String header, String value );

        /// <summary>
        /// ContentLength64 is a long, so body sizes above the int range still fit.
        /// </summary>
        long ContentLength64 { get; set; }

        int StatusCode { get; set; }

        Stream OutputStream { get; }

        // headers
        String ContentType { get; set; }

        Encoding ContentEncoding { get; set; }
    }
}
