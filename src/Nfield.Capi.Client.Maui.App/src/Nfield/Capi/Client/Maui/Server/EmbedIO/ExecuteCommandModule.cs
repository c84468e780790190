/*
 * Runs a named command for the web client. The request body is read as the parameter string, the
 * command name comes from the route and an optional callback id comes from the extra path segment.
 * ICommandProcessor processes the command, its result is serialized to JSON and returned with
 * status 200, and any exception is passed to the base HandleError.
 */
using System.Linq;
using Nfield.Capi.Client.Core.Commands;
using Serilog;
using EmbedIO;
using TordeRia.Json;
using TordeRia.Logging;

namespace Nfield.Capi.Client.Maui.Server.EmbedIO;

internal class ExecuteCommandModule : InterviewModuleBase
{
    private readonly ICommandProcessor _commandProcessor;
    private IJsonConverter _jsonConverter;

    public ExecuteCommandModule(ICommandProcessor commandProcessor, IJsonConverter jsonConverter, ILogger logger) :
        base("/ExecuteCommand/{commandName}", logger)
    {
        _commandProcessor = commandProcessor;
        _jsonConverter = jsonConverter;
    }

    public override bool IsFinalHandler => true;

    protected override async Task OnRequestAsync(IHttpContext context)
    {
        try
        
        {
            // The whole body is read synchronously as text; an empty body gives an empty parameter
            // string.
            var commandParameters = new StreamReader(context.Request.InputStream).ReadToEnd();

            // The callback id is the path segment after the command name
            // (/ExecuteCommand/{commandName}/{callbackId}); without it the id stays empty, not null.
            var callbackId = context.Route.SubPath.Trim('/');
            
            // CancellationToken.None means the command is not cancelled if the client disconnects
            // while it runs.
            var result = await HandleApiCommandAsync(context.Route["commandName"], commandParameters, callbackId, CancellationToken.None);

            FillResponse(context.Response, 200, result, "application/json");
        }
        catch (Exception ex)
        {
            HandleError(context, ex);
        }
    }

    private async Task<string> HandleApiCommandAsync(string commandName, string commandParameters,
        string? callbackId, CancellationToken cancellationToken)
    {
        _logger.WithCustomProperty("commandName", commandName)
            .WithCustomProperty("callbackId", callbackId)
            .Debug("Processing command");

        // Nothing after the await needs the request's context, so the continuation may run on any
        // thread.
        var commandResult = await _commandProcessor.ProcessCommandAsync(commandName, commandParameters, callbackId, cancellationToken)
            .ConfigureAwait(false);
        
        var jsonResult = _jsonConverter.SerializeObject(commandResult);

        // The full serialized result is written to the debug log, so large results make large log
        // entries.
        _logger.WithCustomProperty("commandName", commandName).WithCustomProperty("Result", jsonResult)
            .Debug("Done processing command");

        return jsonResult;
    }
}
