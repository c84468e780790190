/*
 * Starts the interview runner's warm-up for the domain named in the route's last segment. On
 * success the response stays empty; an exception is logged and answered with a 500 page.
 */
namespace Nfield.Capi.Client.Forms.Server.EmbedIO
{
  using System;
  using System.Threading.Tasks;
  using global::EmbedIO;
  using Nfield.Capi.Client.Core.Interviewing;
  using Serilog;

  internal class WarnUpInterviewModule : InterviewModuleBase
  {
    private readonly IInterviewRunner _interviewRunner;

    public WarnUpInterviewModule(IInterviewRunner interviewRunner, ILogger logger)
      : base("/Interview/warmup/{domainId}", logger)
    {
      _interviewRunner = interviewRunner;
    }

    public override bool IsFinalHandler => true;

    protected override Task OnRequestAsync(IHttpContext context)
    {
      try
      {
        // The domainId is passed exactly as routed, without the URL decoding the error module
        // applies to its message.
        _interviewRunner.WarmUp(context.Route["domainId"]);
      }
      catch (Exception ex)
      {
        HandleError(context, ex);
      }
      
      return Task.CompletedTask;
    }
  }
}
