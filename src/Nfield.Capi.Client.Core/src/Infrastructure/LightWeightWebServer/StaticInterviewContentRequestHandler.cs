/*
 * Serves interview content files for GET requests whose path starts with /InterviewContent/ in any
 * letter case. The prefix is removed to get a path inside the interview content repository, and
 * the file is streamed from that repository with a MIME type derived from its name. A
 * FileNotFoundException becomes a not-found response.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    [Binding(typeof(StaticInterviewContentRequestHandler))]
    internal class StaticInterviewContentRequestHandler : IHttpRequestHandler
    {
        private readonly ILogger _log;
        private readonly IStaticInterviewContentRepository _staticInterviewContentRepository;

        public StaticInterviewContentRequestHandler(ILogger log, IStaticInterviewContentRepository staticInterviewContentRepository)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(staticInterviewContentRepository, nameof(staticInterviewContentRepository));

            _log = log.ForContext(GetType());
            _staticInterviewContentRepository = staticInterviewContentRepository;
        }

        /// <summary>
        /// Both checks must pass, and this handler accepts nothing other than a GET.
        /// </summary>
        public bool CanProcess(IRequestRouteData routeData)
        {
            Ensure.ArgumentNotNull(routeData, nameof(routeData));

            if (routeData.HttpMethod != HttpMethod.Get)
            {
                return false;
            }

            // The comparison ignores case and needs the trailing slash: /interviewcontent/a.png
            // matches, but a bare /InterviewContent does not.
            return routeData.Url.AbsolutePath.StartsWith("/InterviewContent/", StringComparison.OrdinalIgnoreCase);
        }

        public void ProcessRequest(IRequestRouteData routeData, IHttpRequest request, IHttpResponse response)
        {
            Ensure.ArgumentNotNull(routeData, nameof(routeData));
            Ensure.ArgumentNotNull(request, nameof(request));
            Ensure.ArgumentNotNull(response, nameof(response));

            var filePath = request.Url.LocalPath;
            // Removes the prefix and then the leading slash, e.g. /InterviewContent/img/logo.png
            // becomes img/logo.png.
            var localFilePath = filePath
                .ReplaceOrdinal("/InterviewContent", string.Empty)
                .Substring(1);

            _log
                .WithCustomProperty("localFilePath", localFilePath)
                .Debug("Get interview content request received for file");

            try
            {
                // The repository stream is disposed as soon as the response has been created from
                // it.
                using (var fileStream = _staticInterviewContentRepository.GetFile(localFilePath))
                {
                    var mimeType = MimeTypes.GetMimeType(localFilePath);
                    response.CreateFileResponse(fileStream, mimeType);
                }
                _log
                    .WithCustomProperty("filePath", filePath)
                    .Debug("Created response for interview file");
            }
            catch (FileNotFoundException)
            {
                // The full request path is logged and reported here, not the repository-relative
                // path.
                _log
                    .WithCustomProperty("filePath", filePath)
                    .Error("File not found");
                response.CreateNotFoundErrorResponse(filePath);
            }
        }

        /// <summary>
        /// Same thread-pool wrapper as the app handler: cancellation only prevents the work from
        /// starting.
        /// </summary>
        public async Task ProcessRequestAsync(IRequestRouteData routeData, IHttpRequest request, IHttpResponse response, CancellationToken cancellationToken)
        {
            await Task
                .Run(() => { ProcessRequest(routeData, request, response); }, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
