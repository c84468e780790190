/*
 * Builds HTTP responses on top of IHttpResponse, offering status helpers, cache headers and body
 * writers. Every body write funnels into the public byte-array CopyToOutputStream, which sets
 * ContentLength64 to the byte count and writes the bytes in one call. Strings are first UTF-8
 * encoded and streams converted to byte arrays. Status and content type are set before the body,
 * and callers add cache headers before calling these helpers, because the listener sends headers
 * with the first body bytes.
 */
using System.Globalization;
using System.IO;
using System.Text;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    internal static class HttpResponseExtensions
    {
        public static void CreateNoContentResponse(this IHttpResponse response)
        {
            // No body is written, so the response ends with a zero-length 204.
            response.StatusCode = 204;
            response.ContentLength64 = 0;
        }

        public static void CreateInternalServerErrorResponse(this IHttpResponse response, string message)
        {
            response.CreateErrorResponse(500, message);
        }

        public static void CreateNotFoundErrorResponse(this IHttpResponse response, string resource)
        {
            response.CreateErrorResponse(404, string.Format(CultureInfo.InvariantCulture, "Resource not found: '{0}'", resource));
        }

        public static void CreateErrorResponse(this IHttpResponse response, int statusCode, string message)
        {
            response.StatusCode = statusCode;
            // The message is written as a UTF-8 body, but no content type is set for error
            // responses.
            response.CopyToOutputStream(message);
        }

        public static void CreateFileResponse(this IHttpResponse response, Stream file, string mimeType)
        {
            response.MarkWithMimeType(mimeType);
            response.CopyToOutputStream(file);
        }

        public static void CreateFileResponse(this IHttpResponse response, string fileContent, string mimeType)
        {
            response.MarkWithMimeType(mimeType);
            response.CopyToOutputStream(fileContent);
        }

        public static void EnableNonConditionalCaching(this IHttpResponse response)
        {
            // max age = 30 days
            response.AddHeader("Cache-Control", string.Format(CultureInfo.InvariantCulture, "public, max-age={0}", 2592000));
        }

        public static void DisableCaching(this IHttpResponse response)
        {
            response.AddHeader("Cache-Control", "no-cache, no-store, must-revalidate");
        }

        public static void CreateJsonResponse(this IHttpResponse response, string json)
        {
            // Example: the JSON {"a":"é"} is 9 characters but 10 UTF-8 bytes, because é encodes as
            // two bytes, so ContentLength64 becomes 10.
            response.StatusCode = 200;
            response.ContentType = "application/json";
            response.CopyToOutputStream(json);
        }

        public static void CopyToOutputStream(this IHttpResponse response, byte[] input)
        {
            // The length must be set before the write, since the listener commits the headers on
            // the first body bytes.
            response.ContentLength64 = input.Length;
            response.OutputStream.Write(input, 0, input.Length);
        }

        private static void MarkWithMimeType(this IHttpResponse response, string mimeType)
        {
            response.StatusCode = 200;
            response.ContentType = mimeType;
        }

        private static void CopyToOutputStream(this IHttpResponse response, string input)
        {
            // The encoding is set to match the bytes produced on the next line, so the declared
            // charset agrees with the body.
            response.ContentEncoding = Encoding.UTF8;
            using (var inputStream = new MemoryStream(Encoding.UTF8.GetBytes(input)))
            {
                response.CopyToOutputStream(inputStream);
            }
        }

        private static void CopyToOutputStream(this IHttpResponse response, Stream sourceStream)
        {
            // The stream is converted to bytes first, so the exact length is known before anything
            // is written.
            var input = sourceStream.ToByteArray();

            response.CopyToOutputStream(input);
        }
    }
}
