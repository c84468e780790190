/*
 * Read-only view of an incoming HTTP request: URL, method as a string, headers and body stream.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System;
    using System.Collections.Specialized;
    using System.IO;

    public interface IHttpRequest
    {
        Uri Url { get; }

        string HttpMethod { get; }

        bool HasEntityBody { get; }

        Stream InputStream { get; }

        NameValueCollection Headers { get; }
    }
}
