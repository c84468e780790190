/*
 * Base for the interview EmbedIO modules. It binds each module to its base route, keeps a logger
 * for subclasses and marks the module as a final handler. The static Fill helpers forward
 * unchanged to ResponseHelper, and HandleError logs an exception and turns it into a 500 page
 * carrying its message.
 */
using EmbedIO;
using Serilog;
using System;
using System.IO;

#nullable enable

namespace Nfield.Capi.Client.Maui.Server.EmbedIO;

internal abstract class InterviewModuleBase : WebModuleBase
{
    protected readonly ILogger _logger;
        
    protected InterviewModuleBase(string baseRoute,
        ILogger logger)
       : base(baseRoute) 
    {
        _logger = logger;
    }

    public override bool IsFinalHandler => true;

    /// <summary>
    /// Subclasses call this from their catch blocks; the page shows ex.Message to the caller, while
    /// the log receives the whole exception.
    /// </summary>
    protected void HandleError(IHttpContext context, Exception ex)
    {
        _logger.Error("Internal server error.", ex);
        var response = context.Response;
        FillSimplePageResponse(response, 500, "Internal server error.", ex.Message);
    }

    /// <summary>
    /// ResponseHelper HTML-encodes the title and each text, and every text becomes its own
    /// paragraph.
    /// </summary>
    protected static void FillSimplePageResponse(IHttpResponse response, int statusCode, string title,
        params string[] texts) => ResponseHelper.FillSimplePageResponse(response, statusCode, title, texts);

    protected static void FillResponse(IHttpResponse response, int statusCode, string content, string contentType) => 
        ResponseHelper.FillResponse(response, statusCode, content, contentType);

    protected static void FillResponse(IHttpResponse response, int statusCode, Stream content, string contentType) =>
        ResponseHelper.FillResponse(response, statusCode, content, contentType);

    protected static void FillHtmlResponse(IHttpResponse response, int statusCode, string responseContent) =>
        ResponseHelper.FillHtmlResponse(response, statusCode, responseContent);

    protected static void FillBinaryResponse(IHttpResponse response, int statusCode, byte[] bytes, string contentType) =>
        ResponseHelper.FillBinaryResponse(response, statusCode, bytes, contentType);
}
