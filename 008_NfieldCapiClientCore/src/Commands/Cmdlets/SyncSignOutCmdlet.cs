/*
 * Ends syncing by disposing the client session taken from the provider at construction, then
 * clearing the current user's sync session id.
 */
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.ClientData;

using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
	[CmdletDefinition("SyncSignOut")]
	internal sealed class SyncSignOutCmdlet : CmdletBase
	{
		private readonly IClientSession _clientSession;

		public SyncSignOutCmdlet(IClientSessionProvider clientSessionProvider)
		{
			Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");

			_clientSession = clientSessionProvider.CurrentSession;
		}

		protected override void Execute()
		{
			_clientSession.Dispose();
			// This clears the session id that SyncSignInCmdlet stored from the sign-in reply.
			CurrentUser.Current.SyncSessionId = null;
		}
	}
}
