/*
 * Serves interview content files under the /InterviewContent route. The route prefix is cut from
 * the request path, and the rest is unescaped and opened through the static content repository.
 * Paths beginning with capture/ (in any case) are decrypted into memory with the current user's
 * key before being copied to the response; other paths are streamed directly. MimeTypes sets the
 * content type from the path, and a missing file gives a 404 plain-text reply.
 */
using EmbedIO;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using Nfield.Capi.Client.Maui.Mimetypes;
using TordeRia.Logging;
using Serilog;
using System;
using System.IO;
using System.Threading.Tasks;

#nullable enable

namespace Nfield.Capi.Client.Maui.Server.EmbedIO;

internal class InterviewContentModule : InterviewModuleBase
{
    /// <summary>
    /// Compared against the lower-cased relative path, so it must stay lower case; a match marks
    /// the stored file as encrypted.
    /// </summary>
    private const string EncrypedContentRoute = "capture/";
    /// <summary>
    /// Besides registering the module, its length plus one is used to cut this prefix and the
    /// following slash off the request path.
    /// </summary>
    private const string InterviewContentRoute = "/InterviewContent";
    private readonly IEncryptionFacade _encryptionFacade;
    private readonly ICurrentUser _currentUser;

    private readonly IStaticInterviewContentRepository _staticInterviewContentRepository;

    public InterviewContentModule(
        IStaticInterviewContentRepository staticInterviewContentRepository,
        IEncryptionFacade encryptionFacade,
        ICurrentUser currentUser,
        ILogger logger)
        : base(InterviewContentRoute, logger)
    {
        _staticInterviewContentRepository = staticInterviewContentRepository;
        _encryptionFacade = encryptionFacade;
        _currentUser = currentUser;
    }

    public override bool IsFinalHandler => true;

    protected override Task OnRequestAsync(IHttpContext context)
    {
        // Drops the prefix and the separator: /InterviewContent is 17 characters, so
        // /InterviewContent/capture/a.png keeps capture/a.png.
        var localFilePath = context.Route.Path[(InterviewContentRoute.Length + 1)..];
        // The check runs on the path before it is unescaped below.
        var isEncryptedFile = localFilePath.ToLowerInvariant().StartsWith(EncrypedContentRoute);

        _logger.WithCustomProperty("localFilePath", localFilePath)
            .Debug("Get interview content request received for file");

        try
        {
            // Decodes percent-escapes such as %20 so the repository receives the real file name.
            localFilePath = Uri.UnescapeDataString(localFilePath);

            // The repository stream is disposed when this block ends, so both branches must finish
            // copying it into the response inside the block.
            using (var fileStream = _staticInterviewContentRepository.GetFile(localFilePath))
            {
                var contentType = MimeTypes.GetMimeType(localFilePath);

                if (isEncryptedFile)
                {
                    using var outStream = new MemoryStream();
                    // The whole file is decrypted into memory before anything is written to the
                    // response.
                    _encryptionFacade.Decrypt(_currentUser.EncryptionKey, fileStream, outStream);
                    // Decryption leaves the stream at its end, and FillResponse copies from the
                    // current position, so without the rewind the body would be empty.
                    outStream.Position = 0; // Do not remove position=0

                    FillResponse(context.Response, 200, outStream, contentType!);
                }
                else
                {
                    FillResponse(context.Response, 200, fileStream, contentType!);
                }
            }

            _logger.WithCustomProperty("localFilePath", localFilePath)
                .Debug("Created response for interview file");
        }
        catch (FileNotFoundException)
        {
            _logger.WithCustomProperty("localFilePath", localFilePath).Error("File not found");

            // Only the file name is echoed in the body, not the relative path.
            FillResponse(context.Response, 404, $"File {Path.GetFileName(localFilePath)} not founf", "text/plain");
        }

        return Task.CompletedTask;
    }
}
