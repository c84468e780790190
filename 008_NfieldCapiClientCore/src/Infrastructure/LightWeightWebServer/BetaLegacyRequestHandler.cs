/*
 * Serves static app files whose request path carries a .Beta or .Legacy marker, picking either the
 * marked file or the plain one according to the beta and legacy flags. CanProcess accepts only GET
 * requests that contain one of the markers. ProcessRequest removes each marker whose flag is off,
 * loads the resulting path from the static app content repository, and writes it back with a MIME
 * type taken from that same path. A missing file becomes a not-found response, and any other
 * exception from the repository goes to the caller.
 */
using System;
using System.IO;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;
using Serilog.Events;
using TordeRia.Logging;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    [Binding(typeof(BetaLegacyRequestHandler))]
    internal class BetaLegacyRequestHandler : IHttpRequestHandler
    {
        private readonly ILogger _log;
        private readonly IStaticAppContentRepository _staticAppContentRepository;
        private readonly IBetaLegacyChecker _betaLegacyChecker;

        public BetaLegacyRequestHandler(ILogger log, IStaticAppContentRepository staticAppContentRepository, IBetaLegacyChecker betaLegacyChecker)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(staticAppContentRepository, "staticAppContentRepository");
            Ensure.ArgumentNotNull(betaLegacyChecker, "betaLegacyChecker");

            // ForContext tags this handler's log entries with its runtime type.
            this._log = log.ForContext(base.GetType());
            this._staticAppContentRepository = staticAppContentRepository;
            this._betaLegacyChecker = betaLegacyChecker;
        }

        public bool CanProcess(IRequestRouteData routeData)
        {
            Ensure.ArgumentNotNull(routeData, "routeData");

            // Contains matches the marker anywhere in the path and query, so both "/main.Beta.js"
            // and "/lib/x.Legacy.css" qualify.
            return routeData.HttpMethod == HttpMethod.Get && (routeData.Url.PathAndQuery.Contains(".Beta") || routeData.Url.PathAndQuery.Contains(".Legacy"));
        }

        public void ProcessRequest(IRequestRouteData routeData, IHttpRequest request, IHttpResponse response)
        {
            Ensure.ArgumentNotNull(routeData, "routeData");
            Ensure.ArgumentNotNull(request, "request");
            Ensure.ArgumentNotNull(response, "response");
           
            // LocalPath drops the query string and Substring(1) removes the leading slash, so
            // "/main.Beta.js" becomes "main.Beta.js".
            string substring = request.Url.LocalPath.Substring(1);

            this._log.WithCustomProperty("FilePath", substring).Debug("Get request received for beta file");

            // With beta mode off, "main.Beta.js" turns into "main.js" and the ordinary file is
            // served in its place.
            if (!this._betaLegacyChecker.IsBeta)
            {
                substring = substring.Replace(".Beta", string.Empty);
            }

            if (!this._betaLegacyChecker.IsLegacy)
            {
                substring = substring.Replace(".Legacy", string.Empty);
            }

            response.EnableNonConditionalCaching();
            try
            {
                var fileContent = this._staticAppContentRepository.GetFileContents(substring);

                string mimeType = MimeTypes.GetMimeType(substring);
                response.CreateFileResponse(fileContent, mimeType);
                this._log.WithCustomProperty("FilePath", substring).Debug("Created response for file");
            }
            catch (FileNotFoundException)
            {
                // Only FileNotFoundException is mapped to a 404, and both the log entry and the
                // response report the rewritten path.
                this._log.WithCustomProperty("FilePath", substring).Error("File not found");
                response.CreateNotFoundErrorResponse(substring);
            }
        }
    }
}
