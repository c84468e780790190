/*
 * Serves bundled asset files as the catch-all module at the root path. It first rewrites the
 * requested path into an asset name: the leading slash is dropped, localized JSON names are folded
 * into one file and the favicon path is remapped. It then asks the environment functions for that
 * asset. A found asset is returned with status 200 and a MIME type taken from the route path. A
 * missing asset, or any exception, produces a simple 404 page with the method, the URL and the
 * call stack.
 */
using EmbedIO;

using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Forms.Mimetypes;

using Serilog;

namespace Nfield.Capi.Client.Forms.Server.EmbedIO
{
    internal class DefaultModule : InterviewModuleBase
    {
        private readonly IEnvironmentFuncs _environmentFuncs;

        public DefaultModule(IEnvironmentFuncs environmentFuncs, ILogger logger)
            : base("/", logger)
        {
            _environmentFuncs = environmentFuncs;
        }

        public override bool IsFinalHandler => true;

        protected override System.Threading.Tasks.Task OnRequestAsync(IHttpContext context)
        {
            try
            {
                // The leading slash is dropped so the name matches the asset lookup, e.g.
                // "/index.html" becomes "index.html".
                string file = context.RequestedPath.StartsWith("/") ? context.Route.Path.Substring(1) : context.Route.Path;
                
                // Localized JSON names map onto the single asset, e.g. "labels-en.json" and
                // "labels-en-us.json" both become "labels.json". The "-en.json" step runs last,
                // since it would also rewrite "-en-en.json" to "-en.json".
                file = file.Replace("-en-us.json", ".json");
                file = file.Replace("-en-en.json", ".json");
                file = file.Replace("-en.json", ".json");
                // The favicon requested under "Content/" is served from the single root-level
                // "favicon.ico" asset.
                file = file.Replace("Content/favicon-nfield.ico", "favicon.ico");
                
                var assetFile = _environmentFuncs.GetAssetsFile(file);

                // A null result from the asset lookup is treated as "not found".
                if (assetFile != null)
                {
                    // The MIME type is taken from the unrewritten route path; the rewrites above
                    // keep the extension (".json", ".ico"), so the type is unchanged.
                    FillResponse(context.Response, 200, assetFile, MimeTypes.GetMimeType(context.Route.Path));
                    return System.Threading.Tasks.Task.CompletedTask;
                }

                FillSimplePageResponse(
                   context.Response, 
                   404, 
                   "404. Page not found.", 
                   $"{context.Request.HttpMethod} {context.Request.RawUrl} not found.", 
                   $"CallStack: {System.Environment.StackTrace}");
            }
            catch (System.Exception ex)
            {
                // Exceptions are also answered with 404 rather than a server error, with the
                // exception message added to the page.
                FillSimplePageResponse(
                   context.Response, 
                   404, 
                   "404. Page not found.", 
                   $"{context.Request.HttpMethod} {context.Request.RawUrl} not found.", 
                   $"Error Message:{ex.Message}", 
                   $"CallStack: {System.Environment.StackTrace}");
            }

            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
