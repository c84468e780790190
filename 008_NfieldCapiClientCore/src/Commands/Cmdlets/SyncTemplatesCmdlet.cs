/*
 * Brings the local templates and themes in line with a list supplied in the parameters. It syncs
 * the default template when that is flagged, then syncs in parallel every template that changed or
 * has a changed theme. Afterwards it deletes local templates that are not in the list. Execute
 * returns whether any sync work was started. Each per-template sync runs through ProcessDelegate,
 * and a failure there ends the whole run.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Threading;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("SyncTemplates")]
    internal sealed class SyncTemplatesCmdlet : CmdletWithResultBase<bool, SyncTemplatesParameter>
    {
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ILogger _log;
        private readonly ISyncPlugin _syncPlugin;
        private readonly IParallelHandler _parallelHandler;
        private readonly IInterviewServiceManager _interviewServiceManager;
		public SyncTemplatesCmdlet(ICmdletInvoker cmdletInvoker, ISyncPluginProvider syncPluginProvider, ILogger log, IParallelHandler parallelHandler, IInterviewServiceManager interviewServiceManager)
        {
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(syncPluginProvider, "syncPluginProvider");
			Ensure.ArgumentNotNull(parallelHandler, "parallelHandler");
            Ensure.ArgumentNotNull(interviewServiceManager, "interviewServiceManager");

            _cmdletInvoker = cmdletInvoker;
            _log = log.ForContext(GetType());
            // The plugin is read once here, so this instance keeps whichever sync plugin was
            // current when it was constructed.
            _syncPlugin = syncPluginProvider.CurrentSyncPlugin;
			_parallelHandler = parallelHandler;
            _interviewServiceManager = interviewServiceManager;
        }

        protected override bool Execute(SyncTemplatesParameter parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            var anyChanges = false;

            // The flag is set before any template filtering, so a changed default template alone
            // makes the result true.
            if (parameters.HasDefaultTemplateChanged)
            {
                _cmdletInvoker.SyncDefaultTemplate();
                anyChanges = true;
            }

            var templateList = parameters.TemplateList.ToList();

            // A template is selected when its own content changed or any one of its themes
            // changed. A template whose content and themes are all unchanged is skipped entirely.
            var templateToSync = templateList.Where(t => t.HasTemplateChanged || t.Themes.Any(th => th.HasThemeChanged)).ToList();
            
            if (templateToSync.Any())
            {
                // The UI notice and the interview service reload happen once per run, before any
                // template is synced, and only when at least one template was selected.
                _syncPlugin.NotifyUiDownloadMessage("templates and themes", null, false);
                _interviewServiceManager.ReloadWhenNeeded();
                anyChanges = true;
            }
        
			try
            {
				// The cleanup below runs inside the same try, and it runs even when no template
				// was selected.
				_parallelHandler.Execute(templateToSync, ProcessDelegate);

				_log.Verbose("Sync templates completed");

                // Server names are upper-cased before the set difference, so a local name is kept
                // only if it exactly equals an upper-cased server name. For example, server 'Main'
                // protects a local 'MAIN' but not a local 'Main'.
                var locallyCreatedTemplate = _cmdletInvoker.GetLocalTemplates().Except(
                    templateList.Select(t => t.TemplateName.ToUpperInvariant()));

                _cmdletInvoker.DeleteLocalTemplates(CurrentUser.Current.DomainId, locallyCreatedTemplate);

                return anyChanges;
            }
            catch (Exception e)
            {
                _log.Error(e, "Downloading templates failed");
                // When the failure carries an inner exception, that inner exception is rethrown
                // with its original stack trace. Otherwise the caught exception is rethrown as is.
                if (e.InnerException != null)
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

		private void ProcessDelegate(TemplateInfo template)
		{
			try
            {
                _cmdletInvoker.SyncTemplate(template);
            }
            catch (Exception e)
            {
                // The template name is attached to the log entry before rethrowing, so the failing
                // template can be identified.
                _log.WithCustomProperty("TemplateName", template.TemplateName).Error(e, "Sync template failed. Exiting synchronization");
                throw;
			}
		}
	}
}
