/*
 * Gives interview modules one error path and thin response writers, and each writer hands off to
 * ResponseHelper. ResponseHelper writes the status, content type and body straight into an EmbedIO
 * response, turning caching off on each write. It also builds a minimal HTML page from a title and
 * paragraphs. The interview controller calls ResponseHelper directly as well.
 */
namespace Nfield.Capi.Client.Forms.Server.EmbedIO
{
  using System;
  using System.IO;
  using System.Net;
  using System.Text;
  using global::EmbedIO;
  using global::EmbedIO.Utilities;
  using Serilog;

  internal abstract class InterviewModuleBase : WebModuleBase
  {
    protected readonly ILogger _logger;

    protected InterviewModuleBase(string baseRoute, ILogger logger)
      : base(baseRoute)
    {
      _logger = logger;
    }

    /// <summary>
    /// Marks these modules as final, so once a route matches, no later module gets the request.
    /// </summary>
    public override bool IsFinalHandler => true;

    /// <summary>
    /// Logs the exception and answers with a 500 page carrying its message, so derived modules can
    /// catch everything and still return a completed task.
    /// </summary>
    protected void HandleError(IHttpContext context, Exception ex)
    {
      _logger.Error("Internal server error.", ex);
      FillSimplePageResponse(context.Response, 500, "Internal server error.", ex.Message);
    }

    protected static void FillSimplePageResponse(IHttpResponse response, int statusCode, string title, params string[] texts)
    {
      ResponseHelper.FillSimplePageResponse(response, statusCode, title, texts);
    }

    protected static void FillResponse(IHttpResponse response, int statusCode, string content, string contentType)
    {
      ResponseHelper.FillResponse(response, statusCode, content, contentType);
    }

    protected static void FillResponse(IHttpResponse response, int statusCode, Stream content, string contentType)
    {
      ResponseHelper.FillResponse(response, statusCode, content, contentType);
    }

    protected static void FillHtmlResponse(IHttpResponse response, int statusCode, string responseContent)
    {
      ResponseHelper.FillHtmlResponse(response, statusCode, responseContent);
    }

    protected static void FillBinaryResponse(IHttpResponse response, int statusCode, byte[] bytes, string contentType)
    {
      ResponseHelper.FillBinaryResponse(response, statusCode, bytes, contentType);
    }
  }

  public static class ResponseHelper
  {
    public static void FillSimplePageResponse(IHttpResponse response, int statusCode, string title, params string[] texts)
    {
      StringBuilder sb = new StringBuilder();
      // The title and every text are HTML-encoded; a text "a<b" becomes "<p>a&lt;b</p>". An empty
      // texts array gives a page with only the heading.
      sb.Append("<html><H1>" + WebUtility.HtmlEncode(title) + "</H1>");

      foreach (string text in texts)
      {
        sb.Append("<p>" + WebUtility.HtmlEncode(text) + "</p>");
      }

      response.DisableCaching();
      FillHtmlResponse(response, statusCode, sb.ToString());
    }

    public static void FillResponse(IHttpResponse response, int statusCode, string responseContent, string contentType)
    {
      response.StatusCode = statusCode;
      response.ContentType = contentType;

      // The string is always sent as UTF-8, whatever charset contentType names.
      var bytes = Encoding.UTF8.GetBytes(responseContent);
      response.DisableCaching();
      response.OutputStream.Write(bytes, 0, bytes.Length);
    }

    public static void FillResponse(IHttpResponse response, int statusCode, Stream responseContent, string contentType)
    {
      response.StatusCode = statusCode;
      response.ContentType = contentType;

      response.DisableCaching();
      // Copies from the stream's current position to its end. The caller keeps ownership, since
      // the stream is neither rewound nor disposed here.
      responseContent.CopyTo(response.OutputStream);
    }

    public static void FillHtmlResponse(IHttpResponse response, int statusCode, string responseContent)
    {
      response.DisableCaching();
      FillResponse(response, statusCode, responseContent, MimeType.Html);
    }

    public static void FillBinaryResponse(IHttpResponse response, int statusCode, byte[] bytes, string contentType)
    {
      response.DisableCaching();
      response.StatusCode = statusCode;
      response.ContentType = contentType;
      response.OutputStream.Write(bytes, 0, bytes.Length);
    }
  }
}
