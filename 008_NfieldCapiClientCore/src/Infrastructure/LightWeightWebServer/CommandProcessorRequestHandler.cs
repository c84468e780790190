namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Json;
    using TordeRia.Logging;

    using Nfield.Capi.Client.Core.Commands;
    using Nfield.Capi.Client.Core.Repositories;

    using Serilog;

    /// <summary>
    /// The Call Processor Command Handler.
    /// </summary>
    [Binding(typeof(CommandProcessorRequestHandler))]
    internal class CommandProcessorRequestHandler : IHttpRequestHandler
    {
        private readonly ILogger _log;

        private readonly ICommandProcessor _commandProcessor;

        private readonly IJsonConverter _jsonConverter;

        public CommandProcessorRequestHandler(ILogger log, ICommandProcessor commandProcessor, IJsonConverter jsonConverter)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(commandProcessor, "commandProcessor");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");

            this._log = log.ForContext(this.GetType());
            this._commandProcessor = commandProcessor;
            this._jsonConverter = jsonConverter;
        }

        /// <summary>
        /// Whether or not request should be handled by this instance.
        /// </summary>
        /// <param name="routeData">
        /// The route Data.
        /// </param>
        /// <returns>
        /// True if request should be processed by this instance; otherwise false.
        /// </returns>
        public bool CanProcess(IRequestRouteData routeData)
        {
            // Only POST requests are accepted, so a GET to the same path falls through to later
            // handlers or to the "no handler" 500.
            if (routeData.HttpMethod != HttpMethod.Post)
            {
                return false;
            }

            return routeData.UrlPathSegments.HasSegment(UrlPath.Root, "ExecuteCommand");
        }

        /// <summary>
        /// Executes the command associated with the request.
        /// </summary>
        /// <param name="routeData">
        /// The route Data.
        /// </param>
        /// <param name="request">The http request.</param>
        /// <param name="response">The response to write result to.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer.HttpResponseExtensions.CreateInternalServerErrorResponse(Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer.IHttpResponse,System.String)", Justification = "Is only used by developers")]
        public void ProcessRequest(IRequestRouteData routeData, IHttpRequest request, IHttpResponse response)
        {
            this._log.WithCustomProperty("RouteDataUrl", routeData.Url).Debug("Execute command request received");

            // Segment 1 is taken as the command name and segment 2 as the callback id, so a
            // request path is expected to have the form /ExecuteCommand/{command}/{callbackId}.
            var command = routeData.UrlPathSegments[1];
            var callbackId = routeData.UrlPathSegments[2];
            // The body is read in full as text and passed through unparsed. A request with no
            // entity body yields an empty string, not null.
            var commandParameters = request.BodyAsString();

            // Caching is turned off before any outcome is written, so error replies are covered as
            // well as command results.
            response.DisableCaching();

            // An empty command segment gets a 500 with a plain message rather than being sent to
            // the command processor.
            if (string.IsNullOrEmpty(command))
            {
                response.CreateInternalServerErrorResponse("No command specified.");
                return;
            }

            // Whatever the command processor returns is serialized and sent with status 200. A
            // failure from a command is therefore not mapped to an error status in this method.
            var resultAsJson = this.HandleApiCommand(command, commandParameters, callbackId);
            response.CreateJsonResponse(resultAsJson);
        }

        /// <summary>
        /// Processes incoming API command.
        /// </summary>
        /// <param name="commandName">
        /// The command name needed to be call.
        /// </param>
        /// <param name="commandParameters">
        /// The parameters need to be passed to the command.
        /// </param>
        /// <param name="callbackId">
        /// The callback Id.
        /// </param>
        /// <returns>
        /// A jsonified string.
        /// </returns>
        private string HandleApiCommand(string commandName, string commandParameters, string callbackId)
        {
            // Command parameters are logged at debug level exactly as posted.
            this._log.WithCustomProperty("CommandName", commandName)
                     .WithCustomProperty("CallbackId", callbackId)
                     .WithCustomProperty("CommandParameters", commandParameters)
                     .Debug("Processing command");

            var result = this._commandProcessor.ProcessCommand(commandName, commandParameters, callbackId);
            // The result is serialized once, and that same string is both logged and returned, so
            // the log shows exactly what the page receives.
            var jsonResult = this._jsonConverter.SerializeObject(result);

            this._log.WithCustomProperty("CommandName", commandName)
                     .WithCustomProperty("Result", jsonResult)
                     .Debug("Done processing command");

            return jsonResult;
        }
    }
}
