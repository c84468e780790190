/*
 * Lets the client poll for command callbacks with GET /CommandCallback. Each request takes at most
 * one callback from the results manager and returns it serialised as JSON, or replies 204 No
 * Content when the dequeue does not report Success.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Commands;
using TordeRia.Json;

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
            // Non-GET requests are turned away before the path segment is checked.
            if (routeData.HttpMethod != HttpMethod.Get)
            {
                return false;
            }

            return routeData.UrlPathSegments.HasSegment(0, "CommandCallback");
        }

        public void ProcessRequest(IRequestRouteData routeData, IHttpRequest request, IHttpResponse response)
        {
            // Caching is disabled so that every poll reaches the server and performs its own
            // dequeue.
            response.DisableCaching();

            // Only one dequeue runs per request, so a client with several pending callbacks has to
            // poll several times.
            var dequeueResult = _commandCallbackResultsManager.DequeueCallback();

            switch (dequeueResult.DequeueStatus)
            {
                case CommandCallbackDequeueResult.CallbackDequeueStatus.Success:
                    string serializedCallback = _jsonConverter.SerializeObject(dequeueResult.Callback);
                    response.CreateJsonResponse(serializedCallback);
                    break;

                // Every status other than Success gets the same empty 204, so the client cannot
                // tell those statuses apart.
                default:
                    response.CreateNoContentResponse();
                    break;
            }
        }
    }
}
