/*
 * Answers polls for finished command callbacks. Each request takes one callback from the shared
 * results manager and returns it as JSON with status 200. If the dequeue status is anything but
 * Ok, it returns an empty 204 response instead. Any exception goes to the base class's error
 * handling.
 */
using EmbedIO;

using Nfield.Capi.Client.Core.Commands;

using TordeRia.Json;

using Serilog;

namespace Nfield.Capi.Client.Forms.Server.EmbedIO
{
    internal class CommandCallBackModule : InterviewModuleBase
    {
        private readonly ICommandCallbackResultsManager _commandCallbackResultsManager;
        private readonly IJsonConverter _jsonConverter;

        public CommandCallBackModule(ICommandCallbackResultsManager commandCallbackResultsManager, IJsonConverter jsonConverter, ILogger logger)
            : base("/CommandCallback/{callbackId}", logger)
        {
            _commandCallbackResultsManager = commandCallbackResultsManager;
            _jsonConverter = jsonConverter;
        }

        /// <summary>
        /// With EmbedIO, true means no later module processes a request once this one has handled
        /// it.
        /// </summary>
        public override bool IsFinalHandler => true;

        protected override System.Threading.Tasks.Task OnRequestAsync(IHttpContext context)
        {
            try
            {
                // Turning off caching makes every poll reach the server, so a callback queued
                // after an earlier empty answer can still be picked up.
                context.Response.DisableCaching();
                CommandCallbackDequeueResult dequeueResult =  _commandCallbackResultsManager.DequeueCallback();
                if (dequeueResult.DequeueStatus == CommandCallbackDequeueResult.CallbackDequeueStatus.Ok)
                {
                    string result = _jsonConverter.SerializeObject(dequeueResult.Callback);
                    FillResponse(context.Response, 200, result, "application/json");
                }
                else
                {
                    // 204 No Content tells the caller that nothing is waiting yet and there is no
                    // body to parse.
                    FillResponse(context.Response, 204, string.Empty, "test/html");
                }
            }
            catch (System.Exception ex)
            {
                HandleError(context, ex);
            }

            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
