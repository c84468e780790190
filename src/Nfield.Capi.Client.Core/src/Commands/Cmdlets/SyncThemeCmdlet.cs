/*
 * Downloads a single theme from the themes client and stores it through the template writer. The
 * response stream is buffered in memory, written as a zip to a temp file named after the theme id,
 * saved under the upper-cased template and theme names with the domain id and MD5, announced to
 * the sync plugin, and the temp file is then deleted.
 */
using System.IO;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("SyncTheme")]
    internal sealed class SyncThemeCmdlet : CmdletBaseAsync<SyncThemeParameters>
    {
        private readonly ILogger _log;
        private readonly IThemesClient _themesClient;
        private readonly ITemplateWriter _templateWriter;
        private readonly IPathProvider _pathProvider;
        private readonly ISyncPlugin _syncPlugin;
        private readonly IFileAccess _fileAccess;

        public SyncThemeCmdlet(
            ILogger log,
            IThemesClient themesClient,
            ITemplateWriter templateWriter,
            ISyncPluginProvider syncPluginProvider,
            IPathProvider pathProvider,
            IFileAccess fileAccess)
        {
            log.ArgumentNotNull(nameof(log));
            themesClient.ArgumentNotNull(nameof(themesClient));
            templateWriter.ArgumentNotNull(nameof(templateWriter));
            syncPluginProvider.ArgumentNotNull(nameof(syncPluginProvider));
            pathProvider.ArgumentNotNull(nameof(pathProvider));
            fileAccess.ArgumentNotNull(nameof(fileAccess));

            _log = log.ForContext(GetType());
            _themesClient = themesClient;
            _templateWriter = templateWriter;
            _pathProvider = pathProvider;
            _syncPlugin = syncPluginProvider.CurrentSyncPlugin;
            _fileAccess = fileAccess;
        }

        protected override async Task ExecuteAsync(SyncThemeParameters parameters)
        {
            parameters.ArgumentNotNull(nameof(parameters));
            var themeInfo = parameters.ThemeInfo;

            await DownloadTheme(themeInfo).ConfigureAwait(false);
        }

        private async Task DownloadTheme(ClientData.ThemeInfo themeInfo)
        {
            _log.WithCustomProperty("ThemeId", themeInfo.ThemeId).Debug("Downloading theme");
            var tempFile = Path.Combine(_pathProvider.TempPath, themeInfo.ThemeId + ".zip");
            // The using block disposes the downloaded response once its stream has been copied,
            // before the writer touches the file.
            using (var data = await _themesClient.GetAsync(themeInfo.ThemeId, CancellationToken).ConfigureAwait(false))
            {
                // We need to seek through the file to properly write it to disk
                // using a memory stream is the most convenient solution here
                using (var ms = new MemoryStream())
                {
                    await data.Stream.CopyToAsync(ms).ConfigureAwait(false);
                    // ToArray copies the buffer, so the whole theme is held in memory twice until
                    // the inner using block ends.
                    _fileAccess.WriteFile(tempFile, ms.ToArray());
                }
            }

            // SaveDownloadTheme reads the temp file written above, so the write must come first
            // and the delete after; the template name is upper-cased the same way the template
            // sync saves it.
            _templateWriter.SaveDownloadTheme(themeInfo.Template.TemplateName.ToUpperInvariant(), themeInfo.ThemeName.ToUpperInvariant(), tempFile, themeInfo.Template.DomainId, themeInfo.ContentMD5);
            _syncPlugin.NotifyUiDownloadMessage("theme", themeInfo.ThemeName, true);

            _fileAccess.DeleteFile(tempFile);
        }
    }
}
