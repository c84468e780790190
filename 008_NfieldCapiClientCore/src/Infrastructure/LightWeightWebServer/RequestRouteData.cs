/*
 * Extracts the routing data from an IHttpRequest once, at construction: the URL, its path segments
 * and the HTTP method as an enum. The values cannot be changed afterwards.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System;

    using TordeRia;

    internal class RequestRouteData : IRequestRouteData
    {
        public RequestRouteData(IHttpRequest request)
        {
            Ensure.ArgumentNotNull(request, "request");

            this.Url = request.Url;
            this.UrlPathSegments = ExtractUriSegmentsFromRequest(request);
            this.HttpMethod = ExtractHttpMethodFromRequest(request);
        }

        public Uri Url { get; private set; }

        public IUrlPathSegments UrlPathSegments { get; private set; }

        public HttpMethod HttpMethod { get; private set; }

        private static IUrlPathSegments ExtractUriSegmentsFromRequest(IHttpRequest request)
        {
            // A null URL gives null segments instead of an exception, since UrlPathSegments
            // rejects a null Uri.
            if (request.Url == null)
            {
                return null;
            }

            return new UrlPathSegments(request.Url);
        }

        private static HttpMethod ExtractHttpMethodFromRequest(IHttpRequest request)
        {
            // The match is case-sensitive and exact, so only "POST" and "GET" are recognised;
            // "get", "PUT" or null all map to Unsupported.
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
