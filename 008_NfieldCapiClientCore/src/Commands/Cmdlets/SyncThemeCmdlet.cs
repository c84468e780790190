/*
 * Downloads one theme as a zip into the temp folder and hands it to the template writer, which
 * stores it under its template. It then tells the UI the theme was downloaded and deletes the
 * temporary zip. Execute only unpacks the parameters, and all the work happens in DownloadTheme,
 * in that order.
 */
using System.IO;
using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("SyncTheme")]
    internal sealed class SyncThemeCmdlet : CmdletBase<SyncThemeParameters>
    {
        private readonly ILogger _log;
        private readonly IClientSession _clientSession;
        private readonly ITemplateWriter _templateWriter;
        private readonly IPathProvider _pathProvider;
        private readonly ISyncPlugin _syncPlugin;
	    private readonly IFileAccess _fileAccess;

        public SyncThemeCmdlet(ILogger log, IClientSessionProvider clientSessionProvider, ITemplateWriter templateWriter, ISyncPluginProvider syncPluginProvider, IPathProvider pathProvider, IFileAccess fileAccess)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(templateWriter, "templateWriter");
            Ensure.ArgumentNotNull(syncPluginProvider, "syncPluginProvider");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");

            _log = log.ForContext(GetType());
            _clientSession = clientSessionProvider.CurrentSession;
            _templateWriter = templateWriter;
            _pathProvider = pathProvider;
            _syncPlugin = syncPluginProvider.CurrentSyncPlugin;
	        _fileAccess = fileAccess;
        }

        protected override void Execute(SyncThemeParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            var themeInfo = parameters.ThemeInfo;
            
            DownloadTheme(themeInfo);
        }

        private void DownloadTheme(ThemeInfo themeInfo)
        {
            _log.WithCustomProperty("ThemeId", themeInfo.ThemeId).Debug("Downloading theme");
            // The temp file is named after the theme id; for example, an id of abc gives abc.zip
            // in the temp folder. Themes with different ids therefore never share a temp file.
            var tempPath = Path.Combine(_pathProvider.TempPath, themeInfo.ThemeId + ".zip");
            _clientSession.DownloadDataToFileFromFullyQualifiedUri(themeInfo.SharedAccessUrl, tempPath, true, true);
            // Template and theme names are upper-cased, so stored themes are keyed in one case.
            // The domain id and the content MD5 come with the theme info and are passed through
            // unchanged.
            _templateWriter.SaveDownloadTheme(
                themeInfo.Template.TemplateName.ToUpperInvariant(),
                themeInfo.ThemeName.ToUpperInvariant(),
                tempPath,
                themeInfo.Template.DomainId,
                themeInfo.ContentMD5);
            _syncPlugin.NotifyUiDownloadMessage("theme", themeInfo.ThemeName, true);
            // The zip is removed only after SaveDownloadTheme has returned, because the writer is
            // given tempPath to read from.
            _fileAccess.DeleteFile(tempPath);
        }
    }
}
