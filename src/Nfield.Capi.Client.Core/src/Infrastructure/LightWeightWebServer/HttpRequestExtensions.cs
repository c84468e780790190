/*
 * Reads the whole request body into a string, or returns an empty string when the request has no
 * body.
 */
using System.IO;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    internal static class HttpRequestExtensions
    {
        public static string BodyAsString(this IHttpRequest request)
        {
            var body = string.Empty;

            if (request.HasEntityBody)
            {
                // StreamReader decodes as UTF-8 by default and honours a byte order mark.
                // Disposing it also closes InputStream, so a second call returns no data.
                using (var reader = new StreamReader(request.InputStream))
                {
                    body = reader.ReadToEnd();
                }
            }

            return body;
        }
    }
}
