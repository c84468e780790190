/*
 * Signs the current user in to the server using the stored domain, credentials, domain id and app
 * version. A missing response or status, and each known failure status, is turned into a specific
 * exception. Any other status is accepted only if the server's interviewer id equals the locally
 * stored one. In that case the default template hash and size, the sync session id and the
 * supervisor flag from the response are copied onto the current user.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System.Security.Authentication;
    using System.Threading.Tasks;
    using ClientData;
    using Communication;
    using FormsInterfaces;
    using TordeRia;
    using TordeRia.Nfield.Capi.Interviewing.Service.Client;

    [CmdletDefinition("SyncSignIn")]
    internal sealed class SyncSignInCmdlet : CmdletBaseAsync
    {
        private readonly ISignInClient _signInClient;
        private readonly IDeviceInformation _deviceInformation;
        private readonly ICurrentUser _currentUser;

        public SyncSignInCmdlet(ISignInClient signInClient, IDeviceInformation deviceInformation, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(signInClient, "signInClient");
            Ensure.ArgumentNotNull(deviceInformation, "deviceInformation");
            Ensure.ArgumentNotNull(currentUser, "currentUser");

            _signInClient = signInClient;
            _deviceInformation = deviceInformation;
            _currentUser = currentUser;
        }

        protected async override Task ExecuteAsync()
        {
            var signInResult = await _signInClient
                .PostAsync(
                    new SignInModel
                    {
                        DomainName = _currentUser.DomainName,
                        Username = _currentUser.UserName,
                        Password = _currentUser.Password,
                        ClientVersion = _deviceInformation.AppVersionName,
                        DomainId = _currentUser.DomainId
                    }, CancellationToken)
                .ConfigureAwait(false);

            // A null result or null status is treated as an authentication failure rather than
            // being allowed to reach the switch.
            if (signInResult == null || signInResult.Status == null)
            {
                throw new AuthenticationException("No valid response from server");
            }

            switch (signInResult.Status)
            {
                case SignInStatus.ClientTooOld:
                    throw new ClientVersionException();
                case SignInStatus.InvalidCredentials:
                    throw new AuthenticationException();
                case SignInStatus.DomainInactive:
                    throw new DomainInactiveException();
                // Every status other than the three failures lands here, so any new server status
                // is treated as success.
                default:
                    // A null local interviewer id also fails, so sign-in requires a previously
                    // known interviewer.
                    if (_currentUser.InterviewerId != null && _currentUser.InterviewerId.Equals(signInResult.InterviewerId))
                    {
                        _currentUser.DefaultTemplateHash = signInResult.DefaultTemplateHash;
                        _currentUser.DefaultTemplateSize = signInResult.DefaultTemplateSize;
                        // The session id stored here marks sync as possible. Sign-out clears it.
                        _currentUser.SyncSessionId = signInResult.SessionId;
                        _currentUser.IsSupervisor = signInResult.IsSupervisor;
                    }
                    else
                    {
                        throw new AuthenticationException("Local user and server user have the same user/pass but aren't the same one");
                    }

                    break;
            }
        }
    }
}
