/*
 * Handles a GET whose first path segment is CancelSync by cancelling the current client session
 * and answering with an empty no-content response. The async entry point runs the same synchronous
 * work on the thread pool.
 */
using Nfield.Capi.Client.Core.Communication;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System.Threading.Tasks;

    using TordeRia;
    using TordeRia.DependencyInjection;

    [Binding(typeof(CancelSyncRequestHandler))]
    internal class CancelSyncRequestHandler : IHttpRequestHandler
    {
        private readonly IClientSessionProvider _clientSessionProvider;

        public CancelSyncRequestHandler(IClientSessionProvider clientSessionProvider)
        {
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            this._clientSessionProvider = clientSessionProvider;
        }

        public bool CanProcess(IRequestRouteData routeData)
        {
            return (routeData.HttpMethod == HttpMethod.Get) && (routeData.UrlPathSegments.HasSegment(0, "CancelSync"));
        }

        public void ProcessRequest(IHttpResponse response)
        {
            // Caching is turned off first so that the reply to this GET is not reused.
            response.DisableCaching();

            this._clientSessionProvider.CancelCurrentSession();

            response.CreateNoContentResponse();
        }

        public async Task ProcessRequestAsync(
            IRequestRouteData routeData,
            IHttpRequest request,
            IHttpResponse response,
            System.Threading.CancellationToken cancellationToken)
        {
            // If the token is already cancelled when Task.Run schedules the work, the session is
            // not cancelled and the await throws. ConfigureAwait(false) resumes without the
            // captured context.
            await Task.Run(
                () =>
                    {
                        this.ProcessRequest(response);
                    },
                cancellationToken).ConfigureAwait(false);
        }
    }
}
