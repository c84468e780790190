/*
 * Brings the full set of templates in line with the server and reports which kind of restart the
 * result calls for. The default template is synced first when it is new or changed; then templates
 * that are new, changed, have a changed theme, or list a different number of themes than are
 * stored locally are synced in parallel through the cmdlet invoker. After a successful parallel
 * run, local templates missing from the server list are deleted. Flags on the returned
 * SyncTemplatesStatus record whether the app or the service needs rebooting, and both may end up
 * set.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Threading;
using TordeRia;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("SyncTemplates")]
    internal sealed class SyncTemplatesCmdlet : CmdletWithResultBaseAsync<SyncTemplatesStatus, SyncTemplatesParameter>
    {
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ILogger _log;
        private readonly ISyncPlugin _syncPlugin;
        private readonly IParallelHandler _parallelHandler;
        private readonly ICurrentUser _currentUser;

        public SyncTemplatesCmdlet(
            ICmdletInvoker cmdletInvoker,
            ISyncPluginProvider syncPluginProvider,
            ILogger log,
            IParallelHandler parallelHandler,
            ICurrentUser currentUser)
        {
            cmdletInvoker.ArgumentNotNull(nameof(cmdletInvoker));
            log.ArgumentNotNull(nameof(log));
            syncPluginProvider.ArgumentNotNull(nameof(syncPluginProvider));
            parallelHandler.ArgumentNotNull(nameof(parallelHandler));
            currentUser.ArgumentNotNull(nameof(currentUser));

            _cmdletInvoker = cmdletInvoker;
            _log = log.ForContext(GetType());
            _syncPlugin = syncPluginProvider.CurrentSyncPlugin;
            _parallelHandler = parallelHandler;
            _currentUser = currentUser;
        }

        protected override async Task<SyncTemplatesStatus> ExecuteAsync(SyncTemplatesParameter parameters)
        {
            parameters.ArgumentNotNull(nameof(parameters));

            var status = new SyncTemplatesStatus();

            if (parameters.HasDefaultTemplateChanged || parameters.IsNewDefaultTemplate)
            {
                await _cmdletInvoker.SyncDefaultTemplateAsync(CancellationToken).ConfigureAwait(false);
                // When IsNewDefaultTemplate is true it wins and sets ServiceRebootNeeded; a
                // changed existing default template sets AppRebootNeeded instead.
                if (parameters.IsNewDefaultTemplate)
                {
                    status.ServiceRebootNeeded = true;
                }
                else
                {
                    status.AppRebootNeeded = true;
                }
            }

            var currentTemplateList = parameters.TemplateList.ToList();

            // Selects templates not flagged IsNewTemplate whose content changed; each of these
            // also lands in templatesChanged, since HasTemplateChanged alone qualifies there.
            var newTemplates = currentTemplateList.Where(t => !t.IsNewTemplate && t.HasTemplateChanged).ToList();
            // A template qualifies if new, changed, holding any changed theme, or when its server
            // theme count differs from the local one, e.g. 3 listed themes against 2 local ones;
            // ToList runs the local lookup once per template.
            var templatesChanged = currentTemplateList.Where(
                t => t.IsNewTemplate || t.HasTemplateChanged || t.Themes.Any(th => th.HasThemeChanged) || t.Themes.Count !=
                    _cmdletInvoker.GetLocalThemes(t.TemplateName).Count()).ToList();

            // newTemplates takes precedence: it sets AppRebootNeeded, and the else branch with
            // ServiceRebootNeeded is skipped even though templatesChanged is then non-empty too.
            if (newTemplates.Any())
            {
                _syncPlugin.NotifyUiDownloadMessage("templates and themes", null, true);
                status.AppRebootNeeded = true;
            }
            else if (templatesChanged.Any())
            {
                _syncPlugin.NotifyUiDownloadMessage("templates and themes", null, true);
                status.ServiceRebootNeeded = true;
            }

            try
            {
                await _parallelHandler.ExecuteAsync(
                    templatesChanged,
                    async template => await ProcessDelegateAsync(template).ConfigureAwait(false),
                    CancellationToken).ConfigureAwait(false);
                _log.Information("Sync templates completed");

                // Both sides are upper-cased invariantly, so matching ignores case; e.g. local
                // 'Alpha','beta' against server 'ALPHA' yields 'BETA', which is the form passed to
                // DeleteLocalTemplates.
                var templatesToDelete =
                    _cmdletInvoker.GetLocalTemplates().Select(t => t.ToUpperInvariant()).Except(currentTemplateList.Select(t => t.TemplateName.ToUpperInvariant())).ToList();
                // Deletion sits inside the try, so it runs only when every parallel sync
                // succeeded.
                if (templatesToDelete.Any())
                {
                    _cmdletInvoker.DeleteLocalTemplates(_currentUser.DomainId, templatesToDelete);
                    status.AppRebootNeeded = true;
                }
            }
            catch (Exception e)
            {
                _log.Error(e, "Downloading templates failed");

                // Required to not lose stack trace informaiton
                if (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }

                throw;
            }

            // The status is returned only on success; any failure above leaves through the throw
            // instead.
            return status;
        }

        private async Task ProcessDelegateAsync(TemplateInfo template)
        {
            try
            {
                await _cmdletInvoker.SyncTemplateAsync(template, CancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Logs the failing template by name and rethrows so the parallel handler and the
                // catch in ExecuteAsync see the error, where it is logged again.
                _log.WithCustomProperty("TemplateName", template.TemplateName).Error(e, "Sync template failed. Exiting synchronization");
                throw;
            }
        }
    }
}
