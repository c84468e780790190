/*
 * Captures the routing details of an HTTP request once, at construction: its URL, that URL split
 * into path segments, and the HTTP method reduced to the supported set.
 */
using System;
using TordeRia;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    public class RequestRouteData : IRequestRouteData
    {
        public RequestRouteData(IHttpRequest request)
        {
            Ensure.ArgumentNotNull(request, "request");

            Url = request.Url;
            UrlPathSegments = ExtractUriSegmentsFromRequest(request);
            HttpMethod = ExtractHttpMethodFromRequest(request);
        }

        public Uri Url { get; private set; }

        public IUrlPathSegments UrlPathSegments { get; private set; }

        public HttpMethod HttpMethod { get; private set; }

        /// <summary>
        /// A request without a URL yields null segments, so callers must check UrlPathSegments for
        /// null.
        /// </summary>
        private static IUrlPathSegments ExtractUriSegmentsFromRequest(IHttpRequest request)
            => (request.Url != null) ? new UrlPathSegments(request.Url) : null;

        /// <summary>
        /// The comparison is exact and case-sensitive, so only "POST" and "GET" are recognized.
        /// Values such as "post", "PUT" or null map to Unsupported.
        /// </summary>
        private static HttpMethod ExtractHttpMethodFromRequest(IHttpRequest request)
        {
            switch (request.HttpMethod)
            {
                case "POST":
                    return HttpMethod.Post;
                case "GET":
                    return HttpMethod.Get;
                default:
                    return HttpMethod.Unsupported;
            }
        }
    }
}
