/*
 * Signs in to the server with the current user's domain, user name, password, domain id and the
 * application's version name. It then copies the returned default template hash and size, sync
 * session id and supervisor flag onto that same user. SyncDefaultTemplateCmdlet reads the hash,
 * and SyncSignOutCmdlet clears the session id.
 */
using System.Diagnostics.CodeAnalysis;
using Nfield.Capi.Client.Core.Communication;

using TordeRia;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("SyncSignIn")]
	internal sealed class SyncSignInCmdlet : CmdletBase
	{
		private readonly IApplicationSettings _applicationSettings;

		private readonly IClientSession _clientSession;

		public SyncSignInCmdlet(IClientSessionProvider clientSessionProvider, IApplicationSettings applicationSettings)
		{
			Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
			Ensure.ArgumentNotNull(applicationSettings, "applicationSettings");

			_clientSession = clientSessionProvider.CurrentSession;
			_applicationSettings = applicationSettings;
		}

		protected override void Execute()
		{
			var user = CurrentUser.Current;
			
			var returnValue = _clientSession.SignIn(user.DomainName, user.UserName, user.Password, _applicationSettings.VersionName, user.DomainId);

			// These values are overwritten on every sign-in, so they always come from the latest
			// reply.
			user.DefaultTemplateHash = returnValue.DefaultTemplateHash;
			user.DefaultTemplateSize = returnValue.DefaultTemplateSize;
			user.SyncSessionId = returnValue.SessionId;
			user.IsSupervisor = returnValue.IsSupervisor;
		}
	}
}
