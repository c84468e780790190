/*
 * Handles the stopwarmup route by asking the interview runner to stop its warm-up. On success
 * nothing is written to the response; on an exception, it is logged and answered with a 500 page
 * carrying the exception message.
 */
namespace Nfield.Capi.Client.Forms.Server.EmbedIO
{
  using System;
  using System.Threading.Tasks;
  using global::EmbedIO;
  using Nfield.Capi.Client.Core.Interviewing;
  using Serilog;

  internal class StopWarnUpInterviewModule : InterviewModuleBase
  {
    private readonly IInterviewRunner _interviewRunner;

    public StopWarnUpInterviewModule(IInterviewRunner interviewRunner, ILogger logger)
      : base("/Interview/stopwarmup", logger)
    {
      _interviewRunner = interviewRunner;
    }

    public override bool IsFinalHandler => true;

    protected override Task OnRequestAsync(IHttpContext context)
    {
      try
      {
        _interviewRunner.StopWarmUp();
      }
      catch (Exception ex)
      {
        HandleError(context, ex);
      }

      return Task.CompletedTask;
    }
  }
}
