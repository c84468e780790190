/*
 * Answers any GET request by reading the file named by the URL path from the static content
 * repository. HTML files go through the partial renderer together with the request, and the
 * rendered string is sent back as a new stream; other files are sent as read. The response is
 * marked cacheable before the lookup, and a missing file yields a not-found response.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;

    using Nfield.Capi.Client.Core.Repositories;

    [Binding(typeof(StaticContentRequestHandler))]
    internal class StaticContentRequestHandler : IHttpRequestHandler
    {
        private readonly IActionsLog _log;
        private readonly IStaticContentRepository _staticContentRepository;
        private readonly IPartialRenderer _partialRenderer;

        public StaticContentRequestHandler(
            IActionsLog log, IStaticContentRepository staticContentRepository, IPartialRenderer partialRenderer)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(staticContentRepository, "staticContentRepository");
            Ensure.ArgumentNotNull(partialRenderer, "partialRenderer");

            this._log = log.GetLogger(this.GetType().Name);
            this._staticContentRepository = staticContentRepository;
            this._partialRenderer = partialRenderer;
        }

        public bool CanProcess(IRequestRouteData routeData)
        {
            Ensure.ArgumentNotNull(routeData, "routeData");
            // The path is not inspected, so this handler matches every GET, including URLs that
            // contain ".Beta".
            return routeData.HttpMethod == HttpMethod.Get;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Should be disposed by the receiving party")]
        private static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        public void ProcessRequest(IRequestRouteData routeData, IHttpRequest request, IHttpResponse response)
        {
            Ensure.ArgumentNotNull(routeData, "routeData");
            Ensure.ArgumentNotNull(request, "request");
            Ensure.ArgumentNotNull(response, "response");

            // Drops the leading slash, so "/index.html" is looked up as "index.html".
            var relativeFilePath = request.Url.LocalPath.Substring(1);
            this._log.Debug("Get request received for file: '{0}'", relativeFilePath);
            response.EnableNonConditionalCaching();

            try
            {
                var fileContents = this._staticContentRepository.GetFile(relativeFilePath);
                var contentType = MimeTypes.GetMimeType(relativeFilePath);
                // This is an exact string comparison, so rendering happens only when the MIME
                // lookup returns precisely "text/html".
                if (contentType == "text/html")
                {
                    var result = this._partialRenderer.Render(fileContents, request, null);
                    response.CreateFileResponse(GenerateStreamFromString(result), contentType);
                }
                else
                {
                    response.CreateFileResponse(fileContents, contentType);
                }
                this._log.Debug("Created response for file: '{0}'", relativeFilePath);
            }
            catch (FileNotFoundException)
            {
                this._log.Debug("File not found: '{0}'", relativeFilePath);
                response.CreateNotFoundErrorResponse(relativeFilePath);
            }
        }
    }
}
