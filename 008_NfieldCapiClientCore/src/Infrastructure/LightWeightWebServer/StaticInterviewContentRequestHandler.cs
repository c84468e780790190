/*
 * Serves GET requests whose path starts with "/InterviewContent/" from the interview content
 * repository. The path, without that prefix and without its leading slash, becomes the repository
 * path. The file is streamed back with a MIME type taken from the path. A missing file is logged
 * as an error and answered with a not-found response.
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

    [Binding(typeof(StaticInterviewContentRequestHandler))]
    internal class StaticInterviewContentRequestHandler : IHttpRequestHandler
    {
        private readonly ILogger _log;

        private readonly IStaticInterviewContentRepository _staticInterviewContentRepository;

        public StaticInterviewContentRequestHandler(
            ILogger log,
            IStaticInterviewContentRepository staticInterviewContentRepository)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(staticInterviewContentRepository, "staticInterviewContentRepository");

            this._log = log.ForContext(this.GetType());
            this._staticInterviewContentRepository = staticInterviewContentRepository;
        }

        public bool CanProcess(IRequestRouteData routeData)
        {
            Ensure.ArgumentNotNull(routeData, "routeData");

            // Non-GET requests are turned away before the URL is looked at.
            if (routeData.HttpMethod != HttpMethod.Get)
            {
                return false;
            }

            // The prefix check ignores case and needs the trailing slash, so a bare
            // "/InterviewContent" is not handled here. It uses AbsolutePath, the escaped form of
            // the path.
            return routeData.Url.AbsolutePath.StartsWith("/InterviewContent/", StringComparison.OrdinalIgnoreCase);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object)")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object[])")]
        public void ProcessRequest(IRequestRouteData routeData, IHttpRequest request, IHttpResponse response)
        {
            Ensure.ArgumentNotNull(routeData, "routeData");
            Ensure.ArgumentNotNull(request, "request");
            Ensure.ArgumentNotNull(response, "response");

            var filePath = request.Url.LocalPath;
            // For example, "/InterviewContent/img/logo.png" first becomes "/img/logo.png" and then
            // "img/logo.png". Replace removes every occurrence of the prefix, not just the first
            // one.
            var localFilePath = filePath.Replace("/InterviewContent", string.Empty).Substring(1);

            this._log.WithCustomProperty("LocalFilePath", localFilePath).Debug(
                "Get interview content request received for file");

            try
            {
                // GetFile runs first, so a missing file throws before any MIME lookup is done. The
                // stream is disposed once the response has been created.
                using (var file = this._staticInterviewContentRepository.GetFile(localFilePath))
                {
                    var mimeType = MimeTypes.GetMimeType(localFilePath);
                    response.CreateFileResponse(file, mimeType);
                }

                // The success and failure logs record the full request path; the earlier debug
                // entry records the repository-relative one.
                this._log.WithCustomProperty("FilePath", filePath).Debug(
                    "Created response for interview file");
            }
            catch (FileNotFoundException)
            {
                this._log.WithCustomProperty("FilePath", filePath).Error("File not found");
                response.CreateNotFoundErrorResponse(filePath);
            }
        }
    }
}
