/*
 * Serializable carrier for an HTTP request's method, URL, headers and raw body bytes, so instances
 * are passed by value when marshalled; the constructor starts Headers as an empty collection.
 */
namespace Nfield.Capi.Client.Core.Infrastructure
{
    using System;
    using System.Collections.Specialized;

    [Serializable]
    public class CrossAppDomainHttpRequest
    {
        public CrossAppDomainHttpRequest()
        {
            Headers = new NameValueCollection();
        }

        public string HttpMethod { get; set; }

        public Uri Url { get; set; }

        public NameValueCollection Headers { get; private set; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Used for simple serialization")]
        public byte[] Body { get; set; }
    }
}
