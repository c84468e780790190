/*
 * Builds HTTP responses on an IHttpResponse by setting the status code, content type and cache
 * headers and writing the body. Every body path ends in the byte-array CopyToOutputStream. Strings
 * are UTF-8 encoded into a MemoryStream, streams are turned into a byte array, and the array
 * length becomes Content-Length before the bytes are written.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Text;

    using Nfield.Capi.Client.Core.Utilities;

    internal static class HttpResponseExtensions
    {
        /// <summary>
        /// Sends 204 with a zero length and writes no body.
        /// </summary>
        public static void CreateNoContentResponse(this IHttpResponse response)
        {
            response.StatusCode = (int)HttpStatusCode.NoContent;
            response.ContentLength64 = 0;
        }

        public static void CreateInternalServerErrorResponse(this IHttpResponse response, string message)
        {
            CreateErrorResponse(response, (int)HttpStatusCode.InternalServerError, message);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer.HttpResponseExtensions.CreateErrorResponse(Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer.IHttpResponse,System.Int32,System.String)", Justification = "internal use only")]
        public static void CreateNotFoundErrorResponse(this IHttpResponse response, string resource)
        {
            // The message names the requested resource, for example "Resource not found:
            // '/InterviewContent/capture/a.jpg'".
            CreateErrorResponse(response, (int)HttpStatusCode.NotFound, string.Format(CultureInfo.InvariantCulture, "Resource not found: '{0}'", resource));
        }

        /// <summary>
        /// The message is written as a UTF-8 body, and no content type is set here.
        /// </summary>
        public static void CreateErrorResponse(this IHttpResponse response, int statusCode, string message)
        {
            response.StatusCode = statusCode;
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
            // max-age is 30 days expressed in seconds: 30 * 24 * 60 * 60 = 2,592,000.
            response.AddHeader("Cache-Control", string.Format(CultureInfo.InvariantCulture, "public, max-age={0}", 30 * 24 * 60 * 60));     
        }

        public static void DisableCaching(this IHttpResponse response)
        {
            // Tells clients not to store the response and to revalidate it. The command and
            // encrypted-content handlers call this before writing their results.
            response.AddHeader("Cache-Control", string.Format(CultureInfo.InvariantCulture, "no-cache, no-store, must-revalidate"));
        }

        public static void CreateJsonResponse(this IHttpResponse response, string json)
        {
            response.StatusCode = (int)HttpStatusCode.OK;
            response.ContentType = "application/json";

            response.CopyToOutputStream(json);
        }

        /// <summary>
        /// Content-Length is set to the array length before the write so that the header matches
        /// the body. The interview handler passes its body bytes here directly, and a null array
        /// throws when its Length is read.
        /// </summary>
        public static void CopyToOutputStream(this IHttpResponse response, byte[] input)
        {
            response.ContentLength64 = input.Length;
            response.OutputStream.Write(input, 0, input.Length);
        }

        private static void MarkWithMimeType(this IHttpResponse response, string mimeType)
        {
            response.StatusCode = (int)HttpStatusCode.OK;
            response.ContentType = mimeType;
        }

        private static void CopyToOutputStream(this IHttpResponse response, string input)
        {
            // The declared encoding matches the bytes produced below. For example, "é" becomes two
            // bytes, so the length counts bytes rather than characters.
            response.ContentEncoding = Encoding.UTF8;
            using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(input)))
            {
                response.CopyToOutputStream(memoryStream);
            }
        }

        private static void CopyToOutputStream(this IHttpResponse response, Stream sourceStream)
        {
            // The whole source is buffered in memory first because its length must be known before
            // anything is written.
            var input = StreamExtensions.ToByteArray(sourceStream);
            response.CopyToOutputStream(input);
        }
    }
}
