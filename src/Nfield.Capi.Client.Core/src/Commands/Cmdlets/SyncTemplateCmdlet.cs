/*
 * Synchronizes one template and its themes with the server. ExecuteAsync downloads the template
 * zip to a temp file and hands it to the template writer only when the template is flagged as
 * changed, then always runs theme processing. Themes go through the parallel handler, each changed
 * one synced through the cmdlet invoker, and afterwards local themes that the server no longer
 * lists are deleted. Template download progress is forwarded to the progress bar, and the sync
 * plugin is told about each saved template.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Threading;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("SyncTemplate")]
    internal sealed class SyncTemplateCmdlet : CmdletBaseAsync<SyncTemplateParameters>
    {
        private readonly ILogger _log;
        private readonly ITemplateWriter _templateWriter;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IPathProvider _pathProvider;
        private readonly ISyncPlugin _syncPlugin;
        private readonly IFileAccess _fileAccess;
        private readonly IParallelHandler _parallelHandler;
        private readonly IDownloadClient _downloadClient;
        private readonly IProgressBar _progressBar;

        public SyncTemplateCmdlet(
            ILogger log,
            ITemplateWriter templateWriter,
            ICmdletInvoker cmdletInvoker,
            ISyncPluginProvider syncPluginProvider,
            IPathProvider pathProvider,
            IFileAccess fileAccess,
            IParallelHandler parallelHandler,
            IDownloadClient downloadClient,
            IProgressBar progressBar)
        {
            log.ArgumentNotNull(nameof(log));
            templateWriter.ArgumentNotNull(nameof(templateWriter));
            cmdletInvoker.ArgumentNotNull(nameof(cmdletInvoker));
            syncPluginProvider.ArgumentNotNull(nameof(syncPluginProvider));
            pathProvider.ArgumentNotNull(nameof(pathProvider));
            fileAccess.ArgumentNotNull(nameof(fileAccess));
            parallelHandler.ArgumentNotNull(nameof(parallelHandler));
            downloadClient.ArgumentNotNull(nameof(downloadClient));
            progressBar.ArgumentNotNull(nameof(progressBar));

            _log = log.ForContext(GetType());
            _templateWriter = templateWriter;
            _cmdletInvoker = cmdletInvoker;
            _pathProvider = pathProvider;
            // The plugin is read once here, so a later change of the provider's current plugin is
            // not seen by this instance.
            _syncPlugin = syncPluginProvider.CurrentSyncPlugin;
            _fileAccess = fileAccess;
            _parallelHandler = parallelHandler;
            _downloadClient = downloadClient;
            _progressBar = progressBar;
        }

        protected override async Task ExecuteAsync(SyncTemplateParameters parameters)
        {
            parameters.ArgumentNotNull(nameof(parameters));

            var templateInfo = parameters.TemplateInfo;

            // Unchanged templates skip the download, but themes are still processed below since
            // each theme carries its own HasThemeChanged flag.
            if (templateInfo.HasTemplateChanged)
            {
                await ProcessTemplateAsync(templateInfo).ConfigureAwait(false);
            }

            await ProcessThemesAsync(templateInfo).ConfigureAwait(false);
        }

        private async Task ProcessTemplateAsync(TemplateInfo templateInfo)
        {
            // The temp name comes from the template id, e.g. id 42 gives '<TempPath>/42.zip'; it
            // is deleted only after SyncTemplateAsync returns, because the writer reads the zip
            // from this path.
            var tempFile = Path.Combine(_pathProvider.TempPath, templateInfo.TemplateId + ".zip");
            await SyncTemplateAsync(templateInfo, tempFile).ConfigureAwait(false);
            _fileAccess.DeleteFile(tempFile);
        }

        private async Task SyncTemplateAsync(TemplateInfo templateInfo, string tempFile)
        {
            _log.WithCustomProperty("TemplateId", templateInfo.TemplateId).Debug("Downloading template");

	        _log.WithCustomProperty("TemplateUrl", templateInfo.SharedAccessUrl).WithCustomProperty("tempFile", tempFile).Debug("Downloading data from url to file");
	        Action<long> onProgress = bytesTransfered => { _progressBar.OnDownloadDataProgress(bytesTransfered); };
	        await _downloadClient.DownloadDataToFileAsync(templateInfo.SharedAccessUrl, tempFile, onProgress, true, CancellationToken).ConfigureAwait(false);

            // The name is stored in invariant upper case, the same form the theme and template
            // cleanup compare against.
            _templateWriter.SaveDownloadTemplate(templateInfo.TemplateName.ToUpperInvariant(), tempFile, templateInfo.DomainId, templateInfo.ContentMD5);
            // Sent only after the save, so the UI is told about the template once it is stored.
            _syncPlugin.NotifyUiDownloadMessage("template", templateInfo.TemplateName, true);
        }

        private async Task ProcessThemesAsync(TemplateInfo templateInfo)
        {
            await SyncThemesAsync(templateInfo).ConfigureAwait(false);
            // Cleanup runs after syncing, so it sees the result of every theme download; if
            // syncing throws, the exception leaves before this line and nothing is deleted.
            DeleteLocalThemes(templateInfo);
        }

        private void DeleteLocalThemes(TemplateInfo templateInfo)
        {
            var themesOnServer = templateInfo.Themes.Select(t => t.ThemeName.ToUpperInvariant()).ToList();
            // Server names are upper-cased but local names are used as returned, so Except keeps
            // every local name absent from that list; e.g. server 'Blue','red' and local
            // 'BLUE','GREEN' leaves 'GREEN' to delete. Except also drops duplicate local names.
            var localThemes = _cmdletInvoker.GetLocalThemes(templateInfo.TemplateName).Except(themesOnServer).ToList();
            _cmdletInvoker.DeleteLocalThemes(templateInfo, localThemes);
        }

        private async Task SyncThemesAsync(TemplateInfo templateInfo)
        {
            try
            {
                // All themes are handed over, but ProcessDelegateAsync returns at once for
                // unchanged ones, so only changed themes reach the invoker.
                await _parallelHandler.ExecuteAsync(templateInfo.Themes.ToList(), async theme => await ProcessDelegateAsync(theme).ConfigureAwait(false), CancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _log.WithCustomProperty("TemplateName", templateInfo.TemplateName).Error(e, "Downloading template failed");

                // Required to not lose stack trace informaiton
                if (e.InnerException != null)
                {
                    // Only one wrapping level is removed: the inner exception is rethrown with its
                    // original trace and the outer one, already logged above, is dropped.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }


                // Reached only when there is no inner exception; rethrows the caught exception
                // unchanged.
                throw;
            }
        }

        internal async Task ProcessDelegateAsync(ThemeInfo theme)
        {
            if (!theme.HasThemeChanged) return;
            _log.WithCustomProperty("ThemeName", theme.ThemeName).Debug("Syncing theme");
            await _cmdletInvoker.SyncThemeAsync(theme, CancellationToken).ConfigureAwait(false);
        }
    }
}
