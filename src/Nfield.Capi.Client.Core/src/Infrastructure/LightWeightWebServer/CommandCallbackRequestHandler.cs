/*
 * Answers GET requests whose first path segment is "CommandCallback" by taking one queued callback
 * from the callback results manager and returning it serialized as JSON. When the dequeue status
 * is anything other than Success, an empty 204 response is sent instead, so a client polling this
 * route gets at most one callback per request. The router asks CanProcess first and then calls
 * ProcessRequestAsync, which runs the synchronous ProcessRequest on the thread pool.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using Nfield.Capi.Client.Core.Commands;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    [Binding(typeof(CommandCallbackRequestHandler))]
    internal class CommandCallbackRequestHandler : IHttpRequestHandler
    {
        private readonly ICommandCallbackResultsManager _commandCallbackResultsManager;

        private readonly IJsonConverter _jsonConverter;

        public CommandCallbackRequestHandler(ICommandCallbackResultsManager commandCallbackResultsManager, IJsonConverter jsonConverter)
        {
            Ensure.ArgumentNotNull(commandCallbackResultsManager, "commandCallbackResultsManager");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");

            _commandCallbackResultsManager = commandCallbackResultsManager;
            _jsonConverter = jsonConverter;
        }

        public bool CanProcess(IRequestRouteData routeData)
        {
            if (routeData.HttpMethod != HttpMethod.Get)
            {
                return false;
            }
            return routeData.UrlPathSegments.HasSegment(0, "CommandCallback");
        }

        public void ProcessRequest(IHttpResponse response)
        {
            // Cache headers go on first, because both response helpers below set the status and
            // write the body, and each poll must reach the server rather than reuse an earlier
            // callback.
            response.DisableCaching();

            CommandCallbackDequeueResult result = _commandCallbackResultsManager.DequeueCallback();
            if (result.DequeueStatus == CommandCallbackDequeueResult.CallbackDequeueStatus.Success)
            {
                var json = _jsonConverter.SerializeObject(result.Callback);
                response.CreateJsonResponse(json);
            }
            else
            {
                // A 204 sets the content length to 0 and writes no body, so the poller sees an
                // empty reply rather than JSON.
                response.CreateNoContentResponse();
            }
        }

        public async System.Threading.Tasks.Task ProcessRequestAsync(IRequestRouteData routeData, IHttpRequest request, IHttpResponse response, System.Threading.CancellationToken cancellationToken)
        {
            // Task.Run keeps the blocking dequeue and write off the caller's thread; the token
            // only stops the work from starting and does not interrupt ProcessRequest once it
            // runs.
            await System.Threading.Tasks.Task.Run(
                            () =>
                            {
                                ProcessRequest(response);
                            },
                            cancellationToken).ConfigureAwait(false);
        }
    }
}
