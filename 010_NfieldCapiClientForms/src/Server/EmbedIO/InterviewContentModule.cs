/*
 * Serves interview content files under "/InterviewContent". The route prefix is removed and the
 * remaining path is URL-unescaped. Rooted paths and paths with ".." segments are rejected. Files
 * whose path starts with "capture/" are decrypted in memory with the current user's encryption key
 * before being sent. Other files are streamed straight from the static content repository.
 * Rejected or missing files get a plain-text 404, and the MIME type always comes from the file
 * extension.
 */
using System.IO;
using System.Threading.Tasks;

using EmbedIO;
using EmbedIO.Net;

using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;

using Nfield.Capi.Client.Forms.Mimetypes;

using TordeRia.Logging;

using Serilog;

namespace Nfield.Capi.Client.Forms.Server.EmbedIO
{
    internal class InterviewContentModule : InterviewModuleBase
    {
        private const string EncrypedContentRoute = "capture/";
        private const string InterviewContentRoute = "/InterviewContent";
        private readonly IStaticInterviewContentRepository _staticInterviewContentRepository;
        private readonly IEncryptionFacade _encryptionFacade;
        private readonly ICurrentUser _currentUser;

        public InterviewContentModule(IStaticInterviewContentRepository staticInterviewContentRepository, IEncryptionFacade encryptionFacade, ICurrentUser currentUser, ILogger logger)
            : base("/InterviewContent", logger)
        {
            _staticInterviewContentRepository = staticInterviewContentRepository;
            _encryptionFacade = encryptionFacade;
            _currentUser = currentUser;
        }

        public override bool IsFinalHandler => true;

        protected override Task OnRequestAsync(IHttpContext context)
        {
            // The prefix length plus one also drops the slash after it, e.g.
            // "/InterviewContent/capture/a.png" gives "capture/a.png".
            var relativeFilePath = context.Route.Path.Substring(InterviewContentRoute.Length + 1);
            // The encryption check is case-insensitive, so "Capture/" and "CAPTURE/" also count as
            // encrypted content.
            var encrypted = relativeFilePath.ToLowerInvariant().StartsWith(EncrypedContentRoute);
            _logger.WithCustomProperty("localFilePath", relativeFilePath).Debug("Get interview content request received for file");

            try
            {
                // Unescaping before the folder check means an encoded "%2E%2E" segment is seen as
                // ".." and rejected.
                relativeFilePath = System.Uri.UnescapeDataString(relativeFilePath);

                if (!IsWithinContentFolder(relativeFilePath))
                {
                    // Throwing FileNotFoundException sends rejected paths through the same 404
                    // branch as files that do not exist.
                    throw new FileNotFoundException("File not found", relativeFilePath);
                }

                using (var fileStream = _staticInterviewContentRepository.GetFile(relativeFilePath))
                {
                    var mimetype = MimeTypes.GetMimeType(relativeFilePath);
                    if (encrypted)
                    {
                        using (var memoryStream = new System.IO.MemoryStream())
                        {
                            // The decrypted bytes are written into memory, and the position is
                            // reset so the response reads them from the start.
                            _encryptionFacade.Decrypt(_currentUser.EncryptionKey, fileStream, memoryStream);
                            memoryStream.Position = 0;
                            // Both streams are disposed when their using blocks end, so
                            // FillResponse has to finish reading them before it returns.
                            FillResponse(context.Response, 200, memoryStream, mimetype);
                        }
                    }
                    else
                    {
                        FillResponse(context.Response, 200, fileStream, mimetype);
                    }
                }

                _logger.WithCustomProperty("localFilePath", relativeFilePath).Debug("Created response for interview file");
            }
            catch (FileNotFoundException)
            {
                _logger.WithCustomProperty("localFilePath", relativeFilePath).Error("File not found");
                string responsestring = "File " + Path.GetFileName(relativeFilePath) + " not founf";
                FillResponse(context.Response, 404, responsestring, "text/plain");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns false for rooted paths and for any path with a segment that is exactly "..",
        /// splitting on both '/' and '\\'. For example, "img/../x.png" gives false, while
        /// "a..b/x.png" gives true.
        /// </summary>
        private static bool IsWithinContentFolder(string relativePath)
        {
            if (Path.IsPathRooted(relativePath))
            {
                return false;
            }

            return System.Array.IndexOf(relativePath.Split('/', '\\'), "..") < 0;
        }
    }
}
