/*
 * Downloads the domain's default template into a temporary zip, hands it to the template writer,
 * then deletes the zip. The domain id and template hash come from the current user, whose
 * DefaultTemplateHash SyncSignInCmdlet fills from the sign-in reply. The steps run in a fixed
 * order: reload the interview service if needed, tell the UI a template download is starting,
 * download, save, delete.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

using TordeRia;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Utilities;

using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("SyncDefaultTemplate")]
	internal class SyncDefaultTemplateCmdlet : CmdletBase
	{
		private readonly ILogger _log;
		private readonly IClientSession _clientSession;
		private readonly ITemplateWriter _templateWriter;
		private readonly IInterviewServiceManager _interviewServiceManager;
		private readonly IPathProvider _pathProvider;
		private readonly ISyncPlugin _syncPlugin;
		private readonly IFileAccess _fileAccess;

		public SyncDefaultTemplateCmdlet(ILogger log, IClientSessionProvider clientSessionProvider, ITemplateWriter templateWriter, IInterviewServiceManager interviewServiceManager, ISyncPluginProvider syncPluginProvider, IPathProvider pathProvider, IFileAccess fileAccess)
		{
			Ensure.ArgumentNotNull(log, "log");
			Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
			Ensure.ArgumentNotNull(templateWriter, "templateWriter");
			Ensure.ArgumentNotNull(interviewServiceManager, "interviewServiceManager");
			Ensure.ArgumentNotNull(syncPluginProvider, "syncPluginProvider");
			Ensure.ArgumentNotNull(fileAccess, "fileAccess");
			
			// The logger is scoped to this cmdlet's type, so the debug entry below can be traced
			// to it.
			_log = log.ForContext(GetType());

			// The session and sync plugin are read from their providers once, at construction, and
			// kept for the later Execute call.
			_clientSession = clientSessionProvider.CurrentSession;
			_templateWriter = templateWriter;
			_interviewServiceManager = interviewServiceManager;
			_pathProvider = pathProvider;
			_syncPlugin = syncPluginProvider.CurrentSyncPlugin;
			_fileAccess = fileAccess;
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Nfield.Capi.Client.Core.Plugins.ISyncPlugin.NotifyUiDownloadMessage(System.String,System.String,System.Boolean)")]
		protected override void Execute()
		{
			// Both values are read before any download, so they describe the user as
			// SyncSignInCmdlet last set them.
			var domainId = CurrentUser.Current.DomainId;
			var defaultTemplateHash = CurrentUser.Current.DefaultTemplateHash;

			// Reload interview service when needed.
			_interviewServiceManager.ReloadWhenNeeded();

			_log.Debug("Downloading Default Template");

			_syncPlugin.NotifyUiDownloadMessage("template", "Default", false);

			// The file name is fixed, so every run uses the same path in the temp folder.
			var templateFileName = Path.Combine(_pathProvider.TempPath, "DefaultTemplate.zip");
			_clientSession.DownloadDataToFile("DefaultTemplate", templateFileName, true, false);

			_templateWriter.SaveDownloadTemplate(null, templateFileName, domainId, defaultTemplateHash);
			// The delete runs only after SaveDownloadTemplate returns. An exception from the
			// download or the save leaves the zip in the temp folder.
			_fileAccess.DeleteFile(templateFileName);
		}
	}
}
