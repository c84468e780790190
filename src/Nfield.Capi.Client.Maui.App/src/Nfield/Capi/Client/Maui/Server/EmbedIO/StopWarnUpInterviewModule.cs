/*
 * Two EmbedIO modules trigger the interview runner's warm-up. /Interview/warmup/{domainId} passes
 * the domain id from the route to WarmUp, and /Interview/stopwarmup calls StopWarmUp. Neither
 * writes a body on success; an exception is logged and answered with a 500 page through
 * HandleError.
 */
using EmbedIO;
using EmbedIO.Routing;
using Nfield.Capi.Client.Core.Interviewing;
using Serilog;
using System;
using System.Threading.Tasks;

#nullable enable

namespace Nfield.Capi.Client.Maui.Server.EmbedIO;

internal class StopWarnUpInterviewModule : InterviewModuleBase
{
    private readonly IInterviewRunner _interviewRunner;
        
    public StopWarnUpInterviewModule(IInterviewRunner interviewRunner,
        ILogger logger)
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
        // On success no status or body is set here.
        return Task.CompletedTask;
    }
}

internal class WarnUpInterviewModule : InterviewModuleBase
{
    private readonly IInterviewRunner _interviewRunner;

    public WarnUpInterviewModule(IInterviewRunner interviewRunner,
        ILogger logger)
        : base("/Interview/warmup/{domainId}", logger)
    {
        _interviewRunner = interviewRunner;
    }

    public override bool IsFinalHandler => true;

    protected override Task OnRequestAsync(IHttpContext context)
    {
        try
        {
            // The route value is passed to WarmUp unchanged.
            _interviewRunner.WarmUp(context.Route["domainId"]);
        }
        catch (Exception ex)
        {
            HandleError(context, ex);
        }

        return Task.CompletedTask;
    }
}
