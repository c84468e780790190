// Stands in for Nancy's Request and Url: method, address, body and headers of one request.
using System;
using System.Collections.Generic;
using Nancy.IO;

namespace Nancy
{
    public class Request : IDisposable
    {
        public Request(string method, Url url, RequestStream body, IDictionary<string, IEnumerable<string>> headers)
        {
            Method = method;
            Url = url;
            Body = body;
            Headers = headers ?? new Dictionary<string, IEnumerable<string>>();
        }

        public string Method { get; private set; }

        public Url Url { get; private set; }

        public RequestStream Body { get; private set; }

        public IDictionary<string, IEnumerable<string>> Headers { get; private set; }

        public void Dispose()
        {
            Body?.Dispose();
        }
    }

    public class Url
    {
        public string Scheme { get; set; }

        public string HostName { get; set; }

        public int? Port { get; set; }

        public string BasePath { get; set; }

        public string Path { get; set; }

        public string Query { get; set; }

        public string Fragment { get; set; }

        public override string ToString()
        {
            return Scheme + "://" + HostName + (Port.HasValue ? ":" + Port.Value : string.Empty) + BasePath + Path + Query + Fragment;
        }
    }
}
