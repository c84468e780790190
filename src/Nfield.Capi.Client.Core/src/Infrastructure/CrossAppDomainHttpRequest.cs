/*
 * Serializable holder for an HTTP request's method, URL, headers and body. Headers start as an
 * empty collection, and only the constructor sets that property.
 */
using System;
using System.Collections.Specialized;

namespace Nfield.Capi.Client.Core.Infrastructure
{
    [Serializable]
    public class CrossAppDomainHttpRequest
    {
        public CrossAppDomainHttpRequest()
        {
            this.Headers = new NameValueCollection();
        }

        public string HttpMethod { get; set; }

        public Uri Url { get; set; }

        public NameValueCollection Headers { get; private set; }

        public byte[] Body { get; set; }
    }
}
