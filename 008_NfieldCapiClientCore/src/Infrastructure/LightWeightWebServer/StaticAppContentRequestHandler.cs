/*
 * Serves GET requests for files held in the static app content repository. The URL path, without
 * its leading slash, is the repository path. Caching is turned on only when the URL has no query
 * string. The MIME type decides how the file is sent: HTML goes through the partial renderer, CSS
 * is read as text, and every other type is streamed. A missing file becomes a not-found response;
 * it is logged as an error unless it is one of four translation files. CanProcess accepts every
 * GET whatever its path.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System;
    using System.IO;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;

    using Nfield.Capi.Client.Core.Repositories;
    using Serilog;

    [Binding(typeof(StaticAppContentRequestHandler))]
    internal class StaticAppContentRequestHandler : IHttpRequestHandler
    {
        private readonly ILogger _log;

        private readonly IStaticAppContentRepository _staticAppContentRepository;

        private readonly IPartialRenderer _partialRenderer;

        public StaticAppContentRequestHandler(
            ILogger log,
            IStaticAppContentRepository staticAppContentRepository,
            IPartialRenderer partialRenderer)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(staticAppContentRepository, "staticAppContentRepository");
            Ensure.ArgumentNotNull(partialRenderer, "partialRenderer");

            // The logger is scoped to this handler's type once, so every entry it writes carries
            // that context.
            this._log = log.ForContext(this.GetType());
            this._staticAppContentRepository = staticAppContentRepository;
            this._partialRenderer = partialRenderer;
        }

        public bool CanProcess(IRequestRouteData routeData)
        {
            Ensure.ArgumentNotNull(routeData, "routeData");

            return routeData.HttpMethod == HttpMethod.Get;
        }

        public void ProcessRequest(IRequestRouteData routeData, IHttpRequest request, IHttpResponse response)
        {
            Ensure.ArgumentNotNull(routeData, "routeData");
            Ensure.ArgumentNotNull(request, "request");
            Ensure.ArgumentNotNull(response, "response");

            // LocalPath always starts with '/', so "/index.html" becomes "index.html". A request
            // for "/" gives an empty path.
            var filePath = request.Url.LocalPath.Substring(1);
            this._log.WithCustomProperty("FilePath", filePath).Debug(
                "Get request received for file");

            // A URL with no query, such as "app.js", is cached; the same file asked for as
            // "app.js?v=2" gets caching disabled.
            if (string.IsNullOrEmpty(request.Url.Query))
            {
                response.EnableNonConditionalCaching();
            }
            else
            {
                response.DisableCaching();
            }

            // Only FileNotFoundException is handled here; any other exception from the repository
            // or the renderer goes up to the caller.
            try
            {
                var mimeType = MimeTypes.GetMimeType(filePath);

                switch (mimeType)
                {
                    case "text/html":
                        this.ProcessHtmlRequest(request.Url, response, filePath, mimeType);
                        break;
                    case "text/css":
                        this.ProcessCssRequest(response, filePath, mimeType);
                        break;
                    default:
                        this.ProcessOtherRequest(response, filePath, mimeType);
                        break;
                }

                this._log.WithCustomProperty("FilePath", filePath).Debug(
                    "Created response for app file");
            }
            catch (FileNotFoundException)
            {
                // A missing file with one of these four translation names, matched as a
                // case-insensitive suffix, still gets a 404 but is not logged as an error.
                if (!filePath.EndsWith("translations-mozil.json", StringComparison.OrdinalIgnoreCase) 
                    && !filePath.EndsWith("translations-mo.json", StringComparison.OrdinalIgnoreCase)
                    && !filePath.EndsWith("translations-en.json", StringComparison.OrdinalIgnoreCase)
                    && !filePath.EndsWith("translations-en-us.json", StringComparison.OrdinalIgnoreCase))
                {
                    this._log.WithCustomProperty("FilePath", filePath).Error("File not found");
                }

                response.CreateNotFoundErrorResponse(filePath);
            }
        }

        private void ProcessOtherRequest(
            IHttpResponse response,
            string filePath,
            string mimeType)
        {
            // The stream is disposed as soon as CreateFileResponse returns, so the response has to
            // consume it inside this block.
            using (var file = this._staticAppContentRepository.GetFile(filePath))
            {
                response.CreateFileResponse(file, mimeType);
            }
        }

        private void ProcessCssRequest(
            IHttpResponse response,
            string filePath,
            string mimeType)
        {
            // CSS is read whole as a string and sent as text, not as a stream.
            var content = this._staticAppContentRepository.GetFileContents(filePath);
            response.CreateFileResponse(content, mimeType);
        }

        private void ProcessHtmlRequest(System.Uri requestUrl, IHttpResponse response, string filePath, string mimeType)
        {
            // No model is passed, so the page gets no "@name" substitution, but partials and @if
            // blocks are still expanded. Passing the request URL lets relative partial paths
            // resolve against the page's own location.
            var htmlContent = this._partialRenderer.Render(requestUrl, filePath, null);
            response.CreateFileResponse(htmlContent, mimeType);
        }
    }
}
