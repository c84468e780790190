/*
 * Downloads the domain's default template archive and saves it to a fixed file under the temp
 * path. It then hands that file to the template writer together with the current user's domain id
 * and template hash, and finally deletes the file. The UI is notified before the request starts.
 * The domain id and hash are read at the very start, so a change to the current user during the
 * await does not affect what is saved.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("SyncDefaultTemplate")]
    internal class SyncDefaultTemplateCmdlet : CmdletBaseAsync
    {
        private readonly ILogger _log;
        private readonly IDefaultTemplateClient _defaultTemplateClient;
        private readonly ITemplateWriter _templateWriter;
        private readonly IPathProvider _pathProvider;
        private readonly ISyncPlugin _syncPlugin;
        private readonly IFileAccess _fileAccess;
        private readonly ICurrentUser _currentUser;

        public SyncDefaultTemplateCmdlet(ILogger logger, IDefaultTemplateClient defaultTemplateClient,
            ITemplateWriter templateWriter, ISyncPluginProvider syncPluginProvider,
            IPathProvider pathProvider, IFileAccess fileAccess, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(defaultTemplateClient, nameof(defaultTemplateClient));
            Ensure.ArgumentNotNull(templateWriter, nameof(templateWriter));
            Ensure.ArgumentNotNull(syncPluginProvider, nameof(syncPluginProvider));
            Ensure.ArgumentNotNull(pathProvider, nameof(pathProvider));
            Ensure.ArgumentNotNull(fileAccess, nameof(fileAccess));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _log = logger.ForContext(GetType());
            _defaultTemplateClient = defaultTemplateClient;
            _templateWriter = templateWriter;
            _pathProvider = pathProvider;
            // The sync plugin is resolved once at construction, so every run notifies the plugin
            // that was current when this cmdlet was built.
            _syncPlugin = syncPluginProvider.CurrentSyncPlugin;
            _fileAccess = fileAccess;
            _currentUser = currentUser;
        }

        protected override async Task ExecuteAsync()
        {
            var domainId = _currentUser.DomainId;
            var defaultTemplateHash = _currentUser.DefaultTemplateHash;

            _log.Debug("Downloading Default Template");
            _syncPlugin.NotifyUiDownloadMessage("template", "Default", false);

            var tempFile = Path.Combine(_pathProvider.TempPath, "DefaultTemplate.zip");
            using (var fileResponse = await _defaultTemplateClient.GetAsync(CancellationToken).ConfigureAwait(false))
            {
                // The response stream is read fully into memory and written out before the
                // response is disposed, so the file is complete before the template writer opens
                // it.
                _fileAccess.WriteFile(tempFile, fileResponse.Stream.ToByteArray());
            }
            // The null first argument is passed as is to SaveDownloadTemplate.
            _templateWriter.SaveDownloadTemplate(null, tempFile, domainId, defaultTemplateHash);
            // If saving throws, this delete is skipped and the downloaded archive stays on disk at
            // the temp path.
            _fileAccess.DeleteFile(tempFile);
        }
    }
}
