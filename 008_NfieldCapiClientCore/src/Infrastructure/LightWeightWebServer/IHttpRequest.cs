/*
 * Read-only view of a request: its URL, the method name as a string, headers, and a body stream
 * flagged by HasEntityBody.
 */
using System;
using System.Collections.Specialized;
using System.IO;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    /// <summary>
    /// Encapsulates an HTTP request
    /// </summary>
    internal interface IHttpRequest
    {
        Uri Url { get; }
        string HttpMethod { get; }
        bool HasEntityBody { get; }
        Stream InputStream { get; }
        NameValueCollection Headers { get; }
    }
}
