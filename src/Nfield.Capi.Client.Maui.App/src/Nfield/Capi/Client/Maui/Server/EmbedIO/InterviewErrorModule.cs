/*
 * Shows an error page for /Interview/error/{errorMessage}: the URL-decoded message from the route
 * becomes the single paragraph of a 500 page titled Internal server error. If building that page
 * throws, HandleError writes a 500 page with the exception message instead.
 */
using EmbedIO;
using Serilog;
using System;
using System.Threading.Tasks;
using System.Web;

#nullable enable

namespace Nfield.Capi.Client.Maui.Server.EmbedIO;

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
            FillSimplePageResponse(context.Response, 500, "Internal server error.",
                HttpUtility.UrlDecode(context.Route["errorMessage"])!);
        }
        catch (Exception ex)
        {
            HandleError(context, ex);
        }

        return Task.CompletedTask;
    }
}
