/*
 * Runs a named command for the client. The whole request body is read as the raw command
 * parameters, and the command name is taken from the route. An optional callback id is passed
 * along with them to the command processor, which returns a CommandResult. That result is
 * serialized to JSON and sent back with status 200. Logging happens before and after processing,
 * and any exception is passed to the base class's error handler.
 */
using System.IO;

using EmbedIO;

using Nfield.Capi.Client.Core.Commands;

using TordeRia.Json;
using TordeRia.Logging;

using Serilog;

namespace Nfield.Capi.Client.Forms.Server.EmbedIO
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    internal class ExecuteCommandModule : InterviewModuleBase
    {
        private readonly ICommandProcessor _commandProcessor;

        private IJsonConverter _jsonConverter;
        
        public ExecuteCommandModule(ICommandProcessor commandProcessor, IJsonConverter jsonConverter, ILogger logger)
            : base("/ExecuteCommand/{commandName}", logger)
        {
            _commandProcessor = commandProcessor;
            _jsonConverter = jsonConverter;
        }

        public override bool IsFinalHandler => true;

        protected override async Task OnRequestAsync(IHttpContext context)
        {
            try
            {
                // The body is read in full as one string and passed on unparsed; interpreting it
                // is left to the command processor.
                string requestBody = new StreamReader(context.Request.InputStream).ReadToEnd();

                // When multiple routenames are found, the callbackId is the last part of the route
                var callbackId = string.Empty;
                // This module's route has only the commandName parameter, so the count is 1 and
                // callbackId stays empty.
                if (context.Route.Names.Count() > 1)
                {
                    callbackId = context.Route.Names.Last();
                }

                // CancellationToken.None means processing is not cancelled through this token,
                // even if the client goes away.
                string response = await HandleApiCommandAsync(
                                      context.Route["commandName"],
                                      requestBody,
                                      callbackId,
                                      CancellationToken.None);
                FillResponse(context.Response, 200, response, "application/application/json");
            }
            catch (Exception ex)
            {
                HandleError(context, ex);
            }
        }
        
        /// <summary>
        /// Logs the command, awaits the processor and serializes its result. The JSON string is
        /// logged and returned as the response body. ConfigureAwait(false) lets the continuation
        /// run without returning to the captured context.
        /// </summary>
        private async Task<string> HandleApiCommandAsync(string commandName, string commandParameters, string callbackId, CancellationToken cancellationToken)
        {
            _logger.WithCustomProperty("commandName", commandName).WithCustomProperty("callbackId", callbackId).Debug("Processing command");
            CommandResult result = await _commandProcessor.ProcessCommandAsync(commandName, commandParameters, callbackId, cancellationToken).ConfigureAwait(false);
            string serializedResult = _jsonConverter.SerializeObject(result);
            _logger.WithCustomProperty("commandName", commandName).WithCustomProperty("Result", serializedResult).Debug("Done processing command");
            return serializedResult;
        }
    }
}
