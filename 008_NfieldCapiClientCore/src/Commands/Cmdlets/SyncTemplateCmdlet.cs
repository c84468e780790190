/*
 * Syncs a template and its themes. When the template is flagged as changed, it downloads the
 * template zip to a temp file, saves it through the writer under the upper-cased template name,
 * and then deletes the temp file. Themes are processed on every run, whether or not the template
 * changed. Changed themes are synced in parallel, and afterwards local themes whose names no
 * longer appear in the template info are deleted. Errors during theme sync are logged with the
 * template name and unwrapped before rethrowing.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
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
    internal sealed class SyncTemplateCmdlet : CmdletBase<SyncTemplateParameters>
    {
        #region Constructors

        public SyncTemplateCmdlet(ILogger log, IClientSessionProvider clientSessionProvider,
            ITemplateWriter templateWriter, ICmdletInvoker cmdletInvoker, ISyncPluginProvider syncPluginProvider,
            IPathProvider pathProvider, IFileAccess fileAccess, IParallelHandler parallelHandler)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(templateWriter, "templateWriter");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(syncPluginProvider, "syncPluginProvider");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(parallelHandler, "parallelHandler");
            
            _log = log.ForContext(GetType());
            _clientSession = clientSessionProvider.CurrentSession;
            _templateWriter = templateWriter;
            _cmdletInvoker = cmdletInvoker;
            _pathProvider = pathProvider;
            _syncPlugin = syncPluginProvider.CurrentSyncPlugin;
            _fileAccess = fileAccess;
            _parallelHandler = parallelHandler;
        }
        
        #endregion

        #region Public Methods

        protected override void Execute(SyncTemplateParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            TemplateInfo templateInfo = parameters.TemplateInfo;

            // This reads the same object as templateInfo. When the template is unchanged, nothing
            // is downloaded and only the themes are processed.
            if (parameters.TemplateInfo.HasTemplateChanged)
                ProcessTemplate(templateInfo);

            ProcessThemes(templateInfo);

        }

        private void ProcessTemplate(TemplateInfo templateInfo)
        {
            // The temp file is named after the template id, so a template with id T1 is written to
            // T1.zip under TempPath.
            var tempFile = Path.Combine(_pathProvider.TempPath, templateInfo.TemplateId + ".zip");

            SyncTemplate(templateInfo, tempFile);

            // The temp file is deleted only when SyncTemplate returns normally. If the download or
            // save throws, the zip is left in the temp path.
            _fileAccess.DeleteFile(tempFile);
        }

        private void SyncTemplate(TemplateInfo templateInfo, string tempFile)
        {
            _log.WithCustomProperty("TemplateId", templateInfo.TemplateId).Debug("Downloading template");
            _log.WithCustomProperty("TemplateUrl", templateInfo.SharedAccessUrl == null ? null : templateInfo.SharedAccessUrl.Split('?')[0])
                .WithCustomProperty("TempFile", tempFile)
                .Debug("Downloading data from url to file");
            _clientSession.DownloadDataToFileFromFullyQualifiedUri(templateInfo.SharedAccessUrl, tempFile);

            // The template name is upper-cased with invariant culture before saving. The domain id
            // and content MD5 are passed along to the writer.
            _templateWriter.SaveDownloadTemplate(templateInfo.TemplateName.ToUpperInvariant(), tempFile, templateInfo.DomainId, templateInfo.ContentMD5);

            _syncPlugin.NotifyUiDownloadMessage("template", templateInfo.TemplateName);
        }

        private void ProcessThemes(TemplateInfo templateInfo)
        {
            // Syncing runs first, so a sync failure throws before any local theme is deleted.
            SyncThemes(templateInfo);
            DeleteLocalThemes(templateInfo);
        }

        private void DeleteLocalThemes(TemplateInfo templateInfo)
        {

            // Server theme names are upper-cased, but local names are compared as returned, with a
            // case-sensitive comparison. Example: server "Blue" becomes "BLUE"; with local themes
            // {BLUE, RED}, only RED is deleted, and a local "Blue" would also be deleted.
            var onDatasource = templateInfo.Themes.Select(t => t.ThemeName.ToUpperInvariant()).ToList();
            var localThemes = _cmdletInvoker.GetLocalThemes(templateInfo.TemplateName).ToList();
                
            var deleteThemes= localThemes.Except(onDatasource).ToList();

            // The invoker is called even when the list to delete is empty.
            _cmdletInvoker.DeleteLocalThemes(templateInfo, deleteThemes);
        }
        
        private void SyncThemes(TemplateInfo templateInfo)
        {
            try
            {
                Action<ThemeInfo> syncTheme = ProcessDelegate;

                _parallelHandler.Execute(templateInfo.Themes.ToList(), syncTheme);
            }
            catch (Exception exception)
            {
                _log.WithCustomProperty("TemplateName", templateInfo.TemplateName).Error(exception, "Downloading template failed");
                if(exception.InnerException != null)
                    ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }

        internal void ProcessDelegate(ThemeInfo theme)
        {
            // Themes not flagged as changed are skipped without a log entry or any call to the
            // invoker.
            if (!theme.HasThemeChanged)
                return;
            _log.WithCustomProperty("ThemeName", theme.ThemeName).Debug("Syncing theme");
            _cmdletInvoker.SyncTheme(theme);
        }
        #endregion

        #region Fields

        private readonly ILogger _log;
        private readonly IClientSession _clientSession;
        private readonly ITemplateWriter _templateWriter;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IPathProvider _pathProvider;
        private readonly ISyncPlugin _syncPlugin;
        private readonly IFileAccess _fileAccess;
        private readonly IParallelHandler _parallelHandler;
        
        #endregion
    }
}
