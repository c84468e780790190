/*
 * Serializable holder for an HTTP response's status code, body, content type and headers. Headers
 * start empty, and the private setter keeps the same collection object.
 */
using System;
using System.Collections.Specialized;

namespace Nfield.Capi.Client.Core.Infrastructure
{
    [Serializable]
    public class CrossAppDomainHttpResponse 
    {
        public CrossAppDomainHttpResponse()
        {
            this.Headers = new NameValueCollection();
        }

        public int StatusCode { get; set; }

        public byte[] Body { get; set; }

        public string ContentType { get; set; }

        public NameValueCollection Headers { get; private set; }
    }
}
