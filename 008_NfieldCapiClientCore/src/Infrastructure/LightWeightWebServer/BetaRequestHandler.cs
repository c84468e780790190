/*
 * Serves static files for GET requests whose path or query contains ".Beta". The marker is removed
 * from the local path before the file is looked up in the static content repository, so a ".Beta"
 * name returns the same file as the plain name. The response is marked cacheable and gets a MIME
 * type chosen from the stripped path. A missing file becomes a not-found response.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System.IO;
    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;
    using Nfield.Capi.Client.Core.Repositories;

    [Binding(typeof(BetaRequestHandler))]
    internal class BetaRequestHandler : IHttpRequestHandler
    {
        private readonly IActionsLog _log;
        private readonly IStaticContentRepository _staticContentRepository;

        public BetaRequestHandler(
            IActionsLog log, IStaticContentRepository staticContentRepository)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(staticContentRepository, "staticContentRepository");

            this._log = log.GetLogger(this.GetType().Name);
            this._staticContentRepository = staticContentRepository;
        }

        public bool CanProcess(IRequestRouteData routeData)
        {
            Ensure.ArgumentNotNull(routeData, "routeData");
            // The check runs on the path and query together, while ProcessRequest strips the
            // marker from the local path only.
            return routeData.HttpMethod == HttpMethod.Get && routeData.Url.PathAndQuery.Contains(".Beta");
        }

        public void ProcessRequest(IRequestRouteData routeData, IHttpRequest request, IHttpResponse response)
        {
            Ensure.ArgumentNotNull(routeData, "routeData");
            Ensure.ArgumentNotNull(request, "request");
            Ensure.ArgumentNotNull(response, "response");

            // Substring(1) drops the leading slash and Replace removes every ".Beta"; for example
            // "/app/main.Beta.js" becomes "app/main.Beta.js", then "app/main.js".
            var relativeFilePath = request.Url.LocalPath.Substring(1);
            relativeFilePath = relativeFilePath.Replace(".Beta", string.Empty);
            this._log.Debug("Get request received for file: '{0}'", relativeFilePath);
            response.EnableNonConditionalCaching();

            try
            {
                var fileContents = this._staticContentRepository.GetFile(relativeFilePath);
                var contentType = MimeTypes.GetMimeType(relativeFilePath);
                response.CreateFileResponse(fileContents, contentType);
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
