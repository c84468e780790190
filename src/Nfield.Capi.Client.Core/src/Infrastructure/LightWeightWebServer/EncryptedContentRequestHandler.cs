/*
 * Serves decrypted JPEG captures. A request whose path begins "InterviewContent/capture" and ends
 * in ".jpg", in any letter case and with any HTTP method, is mapped to a relative path. The
 * encrypted file is read from the static content repository and decrypted in memory with the
 * current user's encryption key. It is then written back with a MIME type derived from the file
 * name. Paths that are empty, rooted, contain a colon or have a ".." segment get a 404 before the
 * repository is touched, and so does a missing file.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    [Binding(typeof(EncryptedContentRequestHandler))]
    internal class EncryptedContentRequestHandler : IHttpRequestHandler
    {
        private readonly IStaticInterviewContentRepository _staticInterviewContentRepository;
        private readonly IEncryptionFacade _encryptionFacade;
        private readonly ILogger _log;
        private readonly ICurrentUser _currentUser;

        public EncryptedContentRequestHandler(
            IEncryptionFacade encryptionFacade,
            IStaticInterviewContentRepository staticInterviewContentRepository,
            ILogger log,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(staticInterviewContentRepository, "staticInterviewContentRepository");
            Ensure.ArgumentNotNull(encryptionFacade, "encryptionFacade");
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(currentUser, "currentUser");

            _staticInterviewContentRepository = staticInterviewContentRepository;
            _encryptionFacade = encryptionFacade;
            _log = log.ForContext(GetType());
            _currentUser = currentUser;
        }

        public bool CanProcess(IRequestRouteData routeData)
        {
            Ensure.ArgumentNotNull(routeData, "routeData");

            // Unlike the command handlers, no HTTP method is checked, so any verb on a matching
            // .jpg path is routed here.
            return routeData.UrlPathSegments.HasSegment(0, "InterviewContent")
                && routeData.UrlPathSegments.HasSegment(1, "capture")
                && Path.GetExtension(routeData.Url.AbsolutePath).Equals(".jpg", StringComparison.OrdinalIgnoreCase);
        }

        public void ProcessRequest(IRequestRouteData routeData, IHttpRequest request, IHttpResponse response)
        {
            Ensure.ArgumentNotNull(routeData, "routeData");
            Ensure.ArgumentNotNull(request, "request");
            Ensure.ArgumentNotNull(response, "response");

            var originalUrl = request.Url.LocalPath;
            // Example: LocalPath "/InterviewContent/capture/a.jpg" becomes "/capture/a.jpg" after
            // the replacement, and Substring(1) drops the leading slash, leaving "capture/a.jpg"
            // as the repository key.
            var filePath = originalUrl.ReplaceOrdinal("/InterviewContent", string.Empty).Substring(1);

            _log.WithCustomProperty("filePath", originalUrl).Debug("Get interview encrypted content request received for file");
            response.DisableCaching();

            // A rejected path gets the same 404 as a missing file, so a caller cannot tell the two
            // cases apart.
            if (!IsRelativeContentPath(filePath))
            {
                _log.WithCustomProperty("filePath", originalUrl).Error("File not found");
                response.CreateNotFoundErrorResponse(originalUrl);
                return;
            }

            try
            {
                // The whole decrypted image is held in a MemoryStream, so memory use grows with
                // file size. Both streams are disposed only after the body has been written.
                using (var stream = _staticInterviewContentRepository.GetFile(filePath))
                {
                    using (var decryptedStream = new MemoryStream())
                    {
                        var mimeType = MimeTypes.GetMimeType(filePath);
                        // Decryption finishes before any status or body is set. If it throws
                        // anything other than FileNotFoundException, the exception propagates out
                        // of ProcessRequestAsync with nothing written.
                        _encryptionFacade.Decrypt(_currentUser.EncryptionKey, stream, decryptedStream);
                        response.CreateFileResponse(decryptedStream, mimeType);
                    }
                }

                _log.WithCustomProperty("filePath", originalUrl).Debug("Created response for encrypted interview file");
            }
            catch (FileNotFoundException)
            {
                _log.WithCustomProperty("filePath", originalUrl).Error("File not found");
                response.CreateNotFoundErrorResponse(originalUrl);
            }
        }

        public async System.Threading.Tasks.Task ProcessRequestAsync(IRequestRouteData routeData, IHttpRequest request, IHttpResponse response, CancellationToken cancellationToken)
        {
            // The synchronous file read, decryption and write run on the thread pool; the token
            // only prevents the work from starting.
            await Task.Run(() => { this.ProcessRequest(routeData, request, response); }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns true only for a non-empty, unrooted path with no ':' and no segment exactly
        /// equal to "..", splitting on both '/' and '\\'. Example: "capture/a.jpg" passes, while
        /// "capture/../x.jpg", "C:/x.jpg" and "/capture/a.jpg" fail; a segment such as "a..b"
        /// passes because only an exact ".." is rejected.
        /// </summary>
        private static bool IsRelativeContentPath(string path)
        {
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path) || path.IndexOf(':') >= 0)
            {
                return false;
            }

            foreach (var segment in path.Split('/', '\\'))
            {
                if (segment == "..")
                {
                    return false;
                }
            }

            return true;
        }
    }
}
