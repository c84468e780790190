/*
 * Reads a request body as text for handlers such as the command processor.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System.IO;

    internal static class HttpRequestExtensions
    {
        /// <summary>
        /// Returns an empty string when there is no entity body. Otherwise it reads the stream to
        /// the end, and disposing the reader also closes the request input stream.
        /// </summary>
        public static string BodyAsString(this IHttpRequest request)
        {
            string body = string.Empty;
            if (request.HasEntityBody)
            {
                using (var inputStreamReader = new StreamReader(request.InputStream))
                {
                    body = inputStreamReader.ReadToEnd();
                }
            }

            return body;
        }
    }
}
