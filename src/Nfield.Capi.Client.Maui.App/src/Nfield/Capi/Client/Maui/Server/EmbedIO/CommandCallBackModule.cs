/*
 * Answers polls for command callback results: each request takes the next result from the callback
 * results manager and returns it as JSON with status 200, or an empty 204 when the dequeue does
 * not succeed. The callbackId route segment is not read here, so the result sent is whatever
 * DequeueCallback yields next.
 */
using Nfield.Capi.Client.Core.Commands;
using Serilog;
using EmbedIO;
using TordeRia.Json;

namespace Nfield.Capi.Client.Maui.Server.EmbedIO;

internal class CommandCallBackModule : InterviewModuleBase
{
    private readonly ICommandCallbackResultsManager _commandCallbackResultsManager;
    private readonly IJsonConverter _jsonConverter;

    public CommandCallBackModule(ICommandCallbackResultsManager commandCallbackResultsManager,
        IJsonConverter jsonConverter, ILogger logger) : base("/CommandCallback/{callbackId}", logger)
    {
        _commandCallbackResultsManager = commandCallbackResultsManager;
        _jsonConverter = jsonConverter;
    }

    /// <summary>
    /// True makes EmbedIO treat the request as handled once this module runs, so no later module
    /// sees it.
    /// </summary>
    public override bool IsFinalHandler => true;

    protected override Task OnRequestAsync(IHttpContext context)
    {
        try
        {
            // The same URL is polled again and again, so a cached reply could hand back an old
            // result.
            context.Response.DisableCaching();

            var callbackDequeueResult = _commandCallbackResultsManager.DequeueCallback();

            switch (callbackDequeueResult.DequeueStatus)
            {
                case CommandCallbackDequeueResult.CallbackDequeueStatus.Success:
                    var commandResult = _jsonConverter.SerializeObject(callbackDequeueResult.Callback);
                    FillResponse(context.Response, 200, commandResult, "application/json");
                    break;
                // Every status other than Success lands here and yields 204 No Content with an
                // empty body.
                default:
                    FillResponse(context.Response, 204, string.Empty, "test/html");
                    break;
            }
        }
        catch (Exception e)
        {
            HandleError(context, e);
        }

        return Task.CompletedTask;
    }
}
