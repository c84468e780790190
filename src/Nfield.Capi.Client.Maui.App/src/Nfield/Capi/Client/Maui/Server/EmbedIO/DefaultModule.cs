/*
 * Serves bundled app assets for any path the more specific modules do not claim. The route path is
 * turned into an asset name, localized JSON and favicon names are rewritten to the single files
 * that are bundled, and the stream from GetAssetsFile is returned with a MIME type. A null stream
 * or any exception produces a simple 404 page instead.
 */
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.Mimetypes;
using Serilog;
using EmbedIO;

namespace Nfield.Capi.Client.Maui.Server.EmbedIO;

internal class DefaultModule : InterviewModuleBase
{
    private readonly IEnvironmentFuncs _environmentFuncs;

    public DefaultModule(IEnvironmentFuncs environmentFuncs, ILogger logger) : base("/", logger)
    {
        _environmentFuncs = environmentFuncs;
    }

    public override bool IsFinalHandler => true;

    protected override Task OnRequestAsync(IHttpContext context)
    {
        try
        {
            var assetName = context.RequestedPath.StartsWith("/")
                ? context.Route.Path.Substring(1)
                : context.Route.Path;

            // Maps localized JSON names to the single bundled file, e.g. "strings-en-us.json"
            // becomes "strings.json"; "-en.json" is replaced last, since it is a suffix of
            // "-en-en.json".
            assetName = assetName.Replace("-en-us.json", ".json");
            assetName = assetName.Replace("-en-en.json", ".json");
            assetName = assetName.Replace("-en.json", ".json");
            // Only this exact path is remapped, so "Content/favicon-obdetec.ico" is served from
            // the bundled "favicon.ico".
            assetName = assetName.Replace("Content/favicon-obdetec.ico", "favicon.ico");

            var contentAsStream = _environmentFuncs.GetAssetsFile(assetName);
            if (contentAsStream is not null)
            {
                // The MIME type comes from the original route path, not the rewritten asset name,
                // so "strings-en-us.json" is still typed by its ".json" extension.
                FillResponse(context.Response, 200, contentAsStream, MimeTypes.GetMimeType(context.Route.Path));
                return Task.CompletedTask;
            }

            // Reached when GetAssetsFile returns null; the page lists the method, the raw URL and
            // the current call stack.
            FillSimplePageResponse(context.Response, 404, "404. Page not found.",
                new[] {$"{context.Request.HttpMethod} {context.Request.RawUrl} not found.", $"CallStack: {Environment.StackTrace}"});
        }
        catch (Exception ex)
        {
            // Any failure, including one inside GetAssetsFile, is reported as a 404 rather than a
            // 500, with the exception message added.
            FillSimplePageResponse(context.Response, 404, "404. Page not found.",
                new[]
                    {$"{context.Request.HttpMethod} {context.Request.RawUrl} not found.", $"Error Message:{ex.Message}", $"CallStack: {Environment.StackTrace}"});
        }

        return Task.CompletedTask;
    }
}
