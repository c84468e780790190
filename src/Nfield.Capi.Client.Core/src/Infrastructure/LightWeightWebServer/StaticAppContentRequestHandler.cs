/*
 * Serves application asset files for GET requests on the lightweight web server. The file path is
 * the URL path without its leading slash, and the MIME type derived from it selects the branch.
 * HTML is rendered through the partial renderer, CSS is read into a string, and anything else is
 * streamed from the assets after an existence check. A response is cacheable unless the URL
 * carries a query string, and a FileNotFoundException from any branch becomes a not-found
 * response.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Serilog;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    [Binding(typeof(StaticAppContentRequestHandler))]
    internal class StaticAppContentRequestHandler : IHttpRequestHandler
    {
        private readonly ILogger _log;
        private readonly IEnvironmentFuncs _environmentFuncs;
        private readonly IPartialRenderer _partialRenderer;

        /// <summary>
        /// The logger is scoped to this class so its entries carry the handler as their source
        /// context.
        /// </summary>
        public StaticAppContentRequestHandler(ILogger log, IEnvironmentFuncs environmentFuncs, IPartialRenderer partialRenderer)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(environmentFuncs, nameof(environmentFuncs));
            Ensure.ArgumentNotNull(partialRenderer, nameof(partialRenderer));

            _log = log.ForContext(GetType());
            _environmentFuncs = environmentFuncs;
            _partialRenderer = partialRenderer;
        }

        /// <summary>
        /// Matches every GET, whatever the path.
        /// </summary>
        public bool CanProcess(IRequestRouteData routeData)
        {
            Ensure.ArgumentNotNull(routeData, nameof(routeData));
            return routeData.HttpMethod == HttpMethod.Get;
        }

        public void ProcessRequest(IRequestRouteData routeData, IHttpRequest request, IHttpResponse response)
        {
            Ensure.ArgumentNotNull(routeData, nameof(routeData));
            Ensure.ArgumentNotNull(request, nameof(request));
            Ensure.ArgumentNotNull(response, nameof(response));

            var localFilePath = request.Url.LocalPath.Substring(1);

            _log
                .WithCustomProperty("filePath", localFilePath)
                .Debug("Get request received for file");

            // Caching depends only on whether a query string is present: /app.js gets
            // non-conditional caching, while /app.js?v=2 has caching disabled.
            if (string.IsNullOrEmpty(request.Url.Query))
            {
                response.EnableNonConditionalCaching();
            }
            else
            {
                response.DisableCaching();
            }

            // Only FileNotFoundException is turned into a not-found response; any other exception
            // leaves this method.
            try
            {
                var mimeType = MimeTypes.GetMimeType(localFilePath);
                switch (mimeType)
                {
                    case "text/html":
                        ProcessHtmlRequest(request.Url, response, localFilePath, mimeType);
                        break;
                    case "text/css":
                        ProcessCssRequest(response, localFilePath, mimeType);
                        break;
                    default:
                        ProcessOtherRequest(response, localFilePath, mimeType);
                        break;
                }
                _log
                    .WithCustomProperty("filePath", localFilePath)
                    .Debug("Created response for app file");
            }
            catch (FileNotFoundException)
            {
                _log
                    .WithCustomProperty("filePath", localFilePath)
                    .Error("File not found");
                response.CreateNotFoundErrorResponse(localFilePath);
            }
        }

        /// <summary>
        /// Runs the synchronous handler on the thread pool; the token is checked only before the
        /// work starts and cannot stop a request already being processed.
        /// </summary>
        public async Task ProcessRequestAsync(IRequestRouteData routeData, IHttpRequest request, IHttpResponse response, CancellationToken cancellationToken)
        {
            await Task
                .Run(() => { ProcessRequest(routeData, request, response); }, cancellationToken)
                .ConfigureAwait(false);
        }

        private void ProcessOtherRequest(IHttpResponse response, string filePath, string mimeType)
        {
            // Checked up front, so a missing asset here gives a not-found response without any
            // exception.
            if (!_environmentFuncs.ExistsAssetFile(filePath))
            {
                _log
                    .WithCustomProperty("filePath", filePath)
                    .Error("File not found");
                response.CreateNotFoundErrorResponse(filePath);
                return;
            }

            using (var fileStream = _environmentFuncs.GetAssetsFile(filePath))
            {
                response.CreateFileResponse(fileStream, mimeType);
            }
        }

        /// <summary>
        /// With no existence check, a missing CSS file reaches the not-found response only if
        /// GetAssetsFile throws FileNotFoundException, which ProcessRequest catches. The file is
        /// read whole into a string and sent as text instead of being streamed.
        /// </summary>
        private void ProcessCssRequest(IHttpResponse response, string filePath, string mimeType)
        {
            string content = string.Empty;
            using (var reader = new StreamReader(_environmentFuncs.GetAssetsFile(filePath)))
            {
                content = reader.ReadToEnd();
            }
            response.CreateFileResponse(content, mimeType);
        }

        private void ProcessHtmlRequest(Uri requestUrl, IHttpResponse response, string filePath, string mimeType)
        {
            // The full request URL, query string included, is passed to the renderer along with
            // the relative path.
            var content = _partialRenderer.Render(requestUrl, filePath, null);

            response.CreateFileResponse(content, mimeType);
        }
    }
}
