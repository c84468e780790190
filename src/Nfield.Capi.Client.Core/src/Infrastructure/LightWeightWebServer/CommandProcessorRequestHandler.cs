/*
 * Runs a named command sent as a POST whose first path segment is "ExecuteCommand", with the
 * command name in the second segment and a callback id in the third. The raw request body is
 * passed unchanged to the command processor as the command parameters. The processor's result is
 * serialized to JSON and returned with status 200. An empty or null command name gets a 500
 * response with a plain message, and the processor is not called. Debug logging records the URL on
 * entry and the serialized result at the end.
 */
using System.Threading.Tasks;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Logging;
using Serilog;
using Nfield.Capi.Client.Core.Commands;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    [Binding(typeof(CommandProcessorRequestHandler))]
    internal class CommandProcessorRequestHandler : IHttpRequestHandler
    {
        private readonly ILogger _log;

        private readonly ICommandProcessor _commandProcessor;

        private readonly IJsonConverter _jsonConverter;

        public CommandProcessorRequestHandler(
            ILogger log,
            ICommandProcessor commandProcessor,
            IJsonConverter jsonConverter)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(commandProcessor, "commandProcessor");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");

            // ForContext tags every log entry from this handler with its type.
            _log = log.ForContext(GetType());
            _commandProcessor = commandProcessor;
            _jsonConverter = jsonConverter;
        }

        public bool CanProcess(IRequestRouteData routeData)
        {
            if (routeData.HttpMethod != HttpMethod.Post)
            {
                return false;
            }

            return routeData.UrlPathSegments.HasSegment(0, "ExecuteCommand");
        }

        public async Task ProcessRequestAsync(
            IRequestRouteData routeData,
            IHttpRequest request,
            IHttpResponse response,
            System.Threading.CancellationToken cancellationToken)
        {
            _log.WithCustomProperty("RouteDataUrl", routeData.Url).Debug("Execute command request received");

            // Example: for the path "/ExecuteCommand/Save/42", commandName is "Save" and
            // callbackId is "42".
            var commandName = routeData.UrlPathSegments[1];
            var callbackId = routeData.UrlPathSegments[2];
            // BodyAsString disposes the request input stream, so the body can be read only once
            // per request.
            var commandParameters = request.BodyAsString();

            // Must come before either response below, since both write the body and the listener
            // sends headers with the first body bytes.
            response.DisableCaching();

            if (string.IsNullOrEmpty(commandName))
            {
                response.CreateInternalServerErrorResponse("No command specified.");
                return;
            }

            // Exceptions from the processor or the serializer propagate to the caller, and no
            // response body is written here in that case.
            var commandResult = await HandleApiCommandAsync(commandName, commandParameters, callbackId, cancellationToken).ConfigureAwait(false);
            response.CreateJsonResponse(commandResult);
        }

        private async Task<string> HandleApiCommandAsync(string commandName, string commandParameters, string callbackId, System.Threading.CancellationToken cancellationToken)
        {
            _log.WithCustomProperty("commandName", commandName).WithCustomProperty("callbackId", callbackId).Debug("Processing command");

            var commandResult = await _commandProcessor.ProcessCommandAsync(commandName, commandParameters, callbackId, cancellationToken).ConfigureAwait(false);

            // The whole serialized result is logged at Debug level, so the log holds whatever the
            // command returned.
            var jsonCommandResult = _jsonConverter.SerializeObject(commandResult);

            _log.WithCustomProperty("commandName", commandName).WithCustomProperty("Result", jsonCommandResult).Debug("Done processing command");

            return jsonCommandResult;
        }
    }
}
