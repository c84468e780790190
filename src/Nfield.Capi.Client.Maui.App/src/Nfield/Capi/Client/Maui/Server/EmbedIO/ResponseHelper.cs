/*
 * Writes status, content type and body to an EmbedIO response, and every helper turns off caching.
 * String bodies are encoded as UTF-8, and stream bodies are copied from the stream's current
 * position. The simple page builds a minimal HTML document with an encoded heading and one encoded
 * paragraph per text.
 */
using EmbedIO;
using System.IO;
using System.Net;
using System.Text;
using HttpResponseExtensions = EmbedIO.HttpResponseExtensions;

#nullable enable

namespace Nfield.Capi.Client.Maui.Server.EmbedIO;

public static class ResponseHelper
{
    public static void FillSimplePageResponse(IHttpResponse response, int statusCode, string title,
        params string[] texts)
    {
        var sb = new StringBuilder();
        // Title and texts are HTML-encoded, so messages containing < or & show as text rather than
        // markup.
        sb.Append($"<html><H1>{WebUtility.HtmlEncode(title)}</H1>");
        // An empty texts array gives a page with only the heading.
        foreach (var t in texts)
        {
            sb.Append($"<p>{WebUtility.HtmlEncode(t)}</p>");
        }
        HttpResponseExtensions.DisableCaching(response);
        FillHtmlResponse(response, statusCode, sb.ToString());
    }


    public static void FillResponse(IHttpResponse response, int statusCode, string responseContent,
        string contentType)
    {
        response.StatusCode = statusCode;
        response.ContentType = contentType;
        // The whole string is encoded to a byte array before it is written to the output stream in
        // one call.
        var buf = Encoding.UTF8.GetBytes(responseContent);
        HttpResponseExtensions.DisableCaching(response);
        response.OutputStream.Write(buf, 0, buf.Length);
    }

    public static void FillResponse(IHttpResponse response, int statusCode, Stream responseContent,
        string contentType)
    {
        response.StatusCode = statusCode;
        response.ContentType = contentType;
        HttpResponseExtensions.DisableCaching(response);
        // Copying starts at the stream's current position, so callers holding a written
        // MemoryStream must rewind it first.
        responseContent.CopyTo(response.OutputStream);
    }

    public static void FillHtmlResponse(IHttpResponse response, int statusCode, string responseContent)
    {
        HttpResponseExtensions.DisableCaching(response);
        FillResponse(response, statusCode, responseContent, "text/html");
    }

    public static void FillBinaryResponse(IHttpResponse response, int statusCode, byte[] bytes, string contentType)
    {
        HttpResponseExtensions.DisableCaching(response);
        response.StatusCode = statusCode;
        response.ContentType = contentType;
        response.OutputStream.Write(bytes, 0, bytes.Length);
    }
}
