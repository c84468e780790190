/*
 * Ends a sync session in three ordered steps. First, pending requests on the lightweight webserver
 * engine are cancelled. Next, the client session is disposed, which closes running web service
 * requests. Last, the current user's sync session id is cleared so that no further sync can run.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using ClientData;
    using Communication;
    using Infrastructure;
    using TordeRia;

    [CmdletDefinition("SyncSignOut")]
    internal sealed class SyncSignOutCmdlet : CmdletBase
    {
        private readonly IClientSession _clientSession;
        private readonly ILightweightWebserverEngine _lightweightWebserverEngine;
        private readonly ICurrentUser _currentUser;

        public SyncSignOutCmdlet(
            IClientSessionProvider clientSessionProvider,
            ILightweightWebserverEngine lightweightWebserverEngine,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(lightweightWebserverEngine, "lightweightWebserverEngine");
            Ensure.ArgumentNotNull(currentUser, "currentUser");

            // The session is captured once, at construction, so Execute disposes whichever session
            // was current when the cmdlet was created.
            _clientSession = clientSessionProvider.CurrentSession;
            _lightweightWebserverEngine = lightweightWebserverEngine;
            _currentUser = currentUser;
        }

        protected override void Execute()
        {
            // Cancel all requests
            _lightweightWebserverEngine.CancelAllRequests();
            
            // Closing all running web service requests by loging out
            _clientSession.Dispose();

            // Clear the sync session id, so that sync is not possible anymore
            _currentUser.SyncSessionId = null;
        }
    }
}
