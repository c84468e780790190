/*
 * Answers with a 500 HTML page that has a fixed title and one paragraph: the error message from
 * the last route segment, URL-decoded.
 */
namespace Nfield.Capi.Client.Forms.Server.EmbedIO
{
  using System;
  using System.Threading.Tasks;
  using System.Web;
  using global::EmbedIO;
  using Serilog;

  internal class InterviewErrorModule : InterviewModuleBase
  {
    public InterviewErrorModule(ILogger logger)
      : base("/Interview/error/{errorMessage}", logger)
    {
    }

    public override bool IsFinalHandler => true;

    protected override Task OnRequestAsync(IHttpContext context)
    {
      try
      {
        // For example, a segment "Disk%20full" shows "Disk full". The page helper then
        // HTML-encodes it before writing.
        FillSimplePageResponse(context.Response, 500, "Internal server error.", HttpUtility.UrlDecode(context.Route["errorMessage"]));
      }
      catch (Exception ex)
      {
        HandleError(context, ex);
      }

      return Task.CompletedTask;
    }
  }
}
