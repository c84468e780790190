namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System.IO;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;

    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Repositories;
    using Nfield.Capi.Client.Core.Utilities;

    using Serilog;

    /// <summary>
    /// A web request handler for encrypted content files in an interview.
    /// </summary>
    [Binding(typeof(EncryptedContentRequestHandler))]
    internal class EncryptedContentRequestHandler : IHttpRequestHandler
    {
        private readonly IStaticInterviewContentRepository _staticInterviewContentRepository;

        private readonly IEncryptionFacade _encryptionFacade;

        private readonly ILogger _log;

        /// <summary>
        /// Initializes a new instance of the <see cref="EncryptedContentRequestHandler"/> class.
        /// </summary>
        /// <param name="encryptionFacade">
        /// An instance of <see cref="IEncryptionFacade"/>
        /// </param>
        /// <param name="staticInterviewContentRepository">
        /// The static Interview Content Repository.
        /// </param>
        /// <param name="log">
        /// The log.
        /// </param>
        public EncryptedContentRequestHandler(
            IEncryptionFacade encryptionFacade, 
            IStaticInterviewContentRepository staticInterviewContentRepository, 
            ILogger log)
        {
            Ensure.ArgumentNotNull(staticInterviewContentRepository, "staticInterviewContentRepository");
            Ensure.ArgumentNotNull(encryptionFacade, "encryptionFacade");
            Ensure.ArgumentNotNull(log, "log");

            this._staticInterviewContentRepository = staticInterviewContentRepository;
            this._encryptionFacade = encryptionFacade;
            this._log = log.ForContext(this.GetType());
        }

        /// <summary>
        /// Decides whethers or not <see cref="IHttpRequestHandler"/> can process the request.
        /// </summary>
        /// <param name="routeData">
        /// The route Data.
        /// </param>
        /// <returns>
        /// True if <paramref name="routeData"/> can be processed by <see cref="IHttpRequestHandler"/>, otherwise false. 
        /// </returns>
        public bool CanProcess(IRequestRouteData routeData)
        {
            Ensure.ArgumentNotNull(routeData, "routeData");

            // A request matches only when all three tests hold: the root segment is
            // InterviewContent, the first segment is capture, and the path ends in .jpg in any
            // letter case. Other content under InterviewContent goes to other handlers.
            return routeData.UrlPathSegments.HasSegment(UrlPath.Root, "InterviewContent")
                   && routeData.UrlPathSegments.HasSegment(UrlPath.First, "capture")
                   && Path.GetExtension(routeData.Url.AbsolutePath)
                           .Equals(".jpg", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Handles the request and write the result to <paramref name="response"/>.
        /// </summary>
        /// <param name="routeData">
        /// The route Data.
        /// </param>
        /// <param name="request">The request to process.</param>
        /// <param name="response">
        /// where result is written tho.
        /// </param>
        public void ProcessRequest(IRequestRouteData routeData, IHttpRequest request, IHttpResponse response)
        {
            Ensure.ArgumentNotNull(routeData, "routeData");
            Ensure.ArgumentNotNull(request, "request");
            Ensure.ArgumentNotNull(response, "response");

            var filePath = request.Url.LocalPath;

            // The InterviewContent prefix and the leading slash are stripped to give a path
            // relative to the content store. For example, /InterviewContent/capture/a.jpg becomes
            // capture/a.jpg. The Replace removes every occurrence, not just the first.
            var fileLocal = filePath.Replace("/InterviewContent", string.Empty).Substring(1);

            this._log.WithCustomProperty("FilePath", filePath).Debug("Get interview encrypted content request received for file");

            response.DisableCaching();

            // Rooted paths and paths with any ".." segment are refused with a 404 before the
            // repository is touched. This keeps lookups inside the content store.
            if (!IsContentRelativePath(fileLocal))
            {
                this._log.WithCustomProperty("FilePath", filePath).Error("File not found");
                response.CreateNotFoundErrorResponse(filePath);
                return;
            }

            try
            {
                using (var file = this._staticInterviewContentRepository.GetFile(fileLocal))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        var mimeType = MimeTypes.GetMimeType(fileLocal);
                        // The whole file is decrypted into memory with the current user's key,
                        // then buffered once more when it is copied to the response. Memory use
                        // therefore grows with image size.
                        this._encryptionFacade.Decrypt(CurrentUser.Current.EncryptionKey, file, memoryStream);
                        response.CreateFileResponse(memoryStream, mimeType);
                    }
                }

                this._log.WithCustomProperty("FilePath", filePath)
                         .Debug("Created response for encrypted interview file");
            }
            catch (FileNotFoundException)
            {
                this._log.WithCustomProperty("FilePath", filePath).Error("File not found");
                response.CreateNotFoundErrorResponse(filePath);
            }
        }

        private static bool IsContentRelativePath(string path)
        {
            // An empty path is rejected as well, so a bare /InterviewContent/ never reaches the
            // repository.
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path))
            {
                return false;
            }

            // Both slash kinds are split on, so a ".." written with backslashes is also caught.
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
