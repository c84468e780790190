/*
 * Serializable carrier for an HTTP response's status code, raw body bytes, content type and
 * headers. Headers has a private setter and starts empty, so callers add entries to that
 * collection rather than replacing it.
 */
namespace Nfield.Capi.Client.Core.Infrastructure
{
    using System;
    using System.Collections.Specialized;

    [Serializable]
    public class CrossAppDomainHttpResponse
    {
        public CrossAppDomainHttpResponse()
        {
            Headers = new NameValueCollection();
        }

        public int StatusCode { get; set; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Used for simple serialization")]
        public byte[] Body { get; set; }

        public string ContentType { get; set; }
        
        public NameValueCollection Headers { get; private set; }
    }
}
