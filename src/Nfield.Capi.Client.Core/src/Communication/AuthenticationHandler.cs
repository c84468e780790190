/*
 * Signs a user in either locally or against the server and reports the outcome as an
 * AuthenticationStatus inside an AuthenticationResult. Both paths follow one order: find or build
 * the user, fill the shared current-user object, initialise the encryption key and then the
 * signing key. Only after both keys succeed is the user stored back with the current API URI and a
 * UTC sign-in time. The local path works from stored data alone. The server path first posts the
 * credentials and app version and maps the server's status before it touches the user store.
 */
namespace Nfield.Capi.Client.Core.Communication
{
    using System.Threading.Tasks;

    using Nfield.Capi.Client.Core.Infrastructure;

    /// <summary>
    /// AuthenticateToLocalApp returns only LocalUserNotFound, LocalSignInExpired,
    /// LocalSignInFailed, ErrorLocalKey or Success. AuthenticateToServerAsync returns only
    /// ErrorServer, ErrorServerWrongCredentials, ErrorServerClientVersionTooLow,
    /// ErrorServerDomainInactive, ErrorServerKey or Success.
    /// </summary>
    public enum AuthenticationStatus
    {
        Success,

        SuccessEquivalentUser,

        ErrorServerWrongCredentials,

        ErrorServerDomainInactive,

        ErrorServerClientVersionTooLow,

        ErrorServerKey,

        LocalSignInFailed,

        LocalUserNotFound,

        /// <summary>
        /// The stored user is flagged to sign in on the server before signing in locally again.
        /// </summary>
        LocalSignInExpired,

        ErrorLocalKey,

        ErrorServer
    }

    /// <summary>
    /// Both methods take the same domain, user name and password. Local sign-in runs synchronously;
    /// server sign-in returns a task because it waits on the network.
    /// </summary>
    public interface IAuthenticationHandler
    {
        AuthenticationResult AuthenticateToLocalApp(string domainName, string userName, string password);

        Task<AuthenticationResult> AuthenticateToServerAsync(string domainName, string userName, string password);
    }
}

namespace Nfield.Capi.Client.Core.Communication
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Serilog;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;
    using TordeRia.Nfield.Capi.Interviewing.Service.Client;
    using TordeRia.Utilities;

    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.FormsInterfaces;
    using Nfield.Capi.Client.Core.Repositories;
    using Nfield.Capi.Client.Core.Utilities;

    /// <summary>
    /// Local sign-in checks the password against the stored salt and hash and opens the user's
    /// keys from the local vaults; server sign-in asks the server, stores the user with a fresh
    /// salt and fetches the keys from the server.
    /// </summary>
    [Binding(typeof(IAuthenticationHandler))]
    public class AuthenticationHandler : IAuthenticationHandler
    {
        private readonly ILogger _logger;
        private readonly IUsersRepository _usersRepository;
        private readonly ISignInClient _signInClient;
        private readonly IKeyManager _keyManager;
        private readonly IPasswordHasher _passwordHasher;
        private readonly ISettingsManager _settingsManager;
        private readonly IDeviceInformation _deviceInformation;
        private readonly ICurrentUser _currentUser;

        public AuthenticationHandler(
            ILogger logger,
            IUsersRepository usersRepository,
            ISignInClient signInClient,
            IKeyManager keyManager,
            IPasswordHasher passwordHasher,
            ISettingsManager settingsManager,
            IDeviceInformation deviceInformation,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(usersRepository, "usersRepository");
            Ensure.ArgumentNotNull(signInClient, "signInClient");
            Ensure.ArgumentNotNull(keyManager, "keyManager");
            Ensure.ArgumentNotNull(passwordHasher, "passwordHasher");
            Ensure.ArgumentNotNull(settingsManager, "settingsManager");
            Ensure.ArgumentNotNull(deviceInformation, "deviceInformation");
            Ensure.ArgumentNotNull(currentUser, "currentUser");

            // ForContext with the runtime type makes Serilog tag every log event with this class
            // as its source context.
            _logger = logger.ForContext(this.GetType());
            _usersRepository = usersRepository;
            _signInClient = signInClient;
            _keyManager = keyManager;
            _passwordHasher = passwordHasher;
            _settingsManager = settingsManager;
            _deviceInformation = deviceInformation;
            _currentUser = currentUser;
        }

        public AuthenticationResult AuthenticateToLocalApp(string domainName, string userName, string password)
        {
            _logger.WithCustomProperty("Username", userName).Verbose("Local authentication: initiated for user");

            // The current API URI from settings is passed to the lookup along with the domain and
            // user name. A null result ends sign-in, and the result then carries no user.
            var localUser = _usersRepository.FindUser(domainName, userName, _settingsManager.GetApiUri());
            if (localUser == null)
            {
                _logger.Verbose("Local authentication: user not found.");
                return new AuthenticationResult(AuthenticationStatus.LocalUserNotFound, null);
            }

            // The server-authentication flag is checked before the password, so a flagged user
            // gets LocalSignInExpired whatever password was typed. The found user is still
            // returned.
            if (localUser.NeedsServerAuthentication)
            {
                _logger.Verbose("Local authentication: user has to sign in on the server.");
                return new AuthenticationResult(AuthenticationStatus.LocalSignInExpired, localUser);
            }

            // The typed password is checked against the salt and hash kept on the stored user; the
            // server path below is what writes them.
            if (!_passwordHasher.CheckPassword(password, localUser.Salt, localUser.Hash))
            {
                _logger.Error("Local authentication: credentials invalid.");
                return new AuthenticationResult(AuthenticationStatus.LocalSignInFailed, localUser);
            }

            // The current user, including the plain password, is filled before the keys are
            // opened. If key setup throws a KeyException, the current user keeps these values and
            // the stored user is not updated.
            SetCurrentUser(localUser, password);
            try
            {
                // The encryption key is initialised before the signing key. Only KeyException
                // becomes ErrorLocalKey; any other exception passes to the caller.
                _keyManager.InitKey(KeyType.EncryptionKey, localUser, password);
                _keyManager.InitKey(KeyType.Signing, localUser, password);
            }
            catch (KeyException e)
            {
                _logger.Error(e, "Local authentication: keys not available.");
                return new AuthenticationResult(AuthenticationStatus.ErrorLocalKey, localUser);
            }

            // The user is stored only after both keys are ready, so LastLogOn and the
            // synchronization URL change only on full success.
            PersistUser(localUser);

            _logger.Debug("Local authentication: succeeded.");
            return new AuthenticationResult(AuthenticationStatus.Success, localUser);
        }

        public async Task<AuthenticationResult> AuthenticateToServerAsync(string domainName, string userName, string password)
        {
            _logger.WithCustomProperty("Username", userName).Verbose("Server authentication: initiated.");

            SignInResult signInResult;
            // Only the post is inside this try, and only HttpRequestException is caught. The app
            // version goes along with the credentials, and a ClientTooOld answer maps to
            // ErrorServerClientVersionTooLow below. CancellationToken.None means the post cannot
            // be cancelled from here.
            try
            {
                signInResult = await _signInClient
                    .PostAsync(
                        new SignInModel
                        {
                            DomainName = domainName,
                            Username = userName,
                            Password = password,
                            ClientVersion = _deviceInformation.AppVersionName
                        }, CancellationToken.None)
                    .ConfigureAwait(false);
            }
            catch (System.Net.Http.HttpRequestException e)
            {
                // No connection to the server: the sign-in page says the server cannot be reached.
                _logger.Error(e, "Server authentication: server not reached.");
                return new AuthenticationResult(AuthenticationStatus.ErrorServer, null);
            }

            // A missing result or a missing status also maps to ErrorServer, but unlike a
            // connection failure it is not logged.
            if (signInResult == null || signInResult.Status == null)
            {
                return new AuthenticationResult(AuthenticationStatus.ErrorServer, null);
            }

            // Only these three statuses count as failures. Any other Status value leaves the
            // switch and continues as a successful sign-in, so a new failure status needs its own
            // case.
            switch (signInResult.Status)
            {
                case SignInStatus.InvalidCredentials:
                    _logger.Error("Server authentication: server could not verify credentials.");
                    return new AuthenticationResult(AuthenticationStatus.ErrorServerWrongCredentials, null);
                case SignInStatus.ClientTooOld:
                    _logger.Error("Server authentication: client version too low");
                    return new AuthenticationResult(AuthenticationStatus.ErrorServerClientVersionTooLow, null);
                case SignInStatus.DomainInactive:
                    _logger.WithCustomProperty("DomainName", domainName).Error("Domain is inactive");
                    return new AuthenticationResult(AuthenticationStatus.ErrorServerDomainInactive, null);
            }

            // A fresh salt on every server sign-in, so the stored hash matches the password the
            // server accepted last.
            var salt = _passwordHasher.GenerateSalt();
            // An existing stored user is reused and overwritten; otherwise a new User is built.
            // Either way the server's domain id, interviewer id and supervisor flag replace the
            // stored values, and the flag is cleared so the next local sign-in can proceed.
            var user = _usersRepository.FindUser(domainName, userName, _settingsManager.GetApiUri()) ?? new User();
            user.DomainId = signInResult.DomainId;
            user.DomainName = domainName;
            user.UserName = userName;
            user.InterviewerId = signInResult.InterviewerId;
            user.IsSupervisor = signInResult.IsSupervisor;
            user.Salt = salt;
            user.Hash = _passwordHasher.HashPassword(password, salt);
            user.NeedsServerAuthentication = false;

            SetCurrentUser(user, password);
            // These server-only values are set after SetCurrentUser, which starts with
            // _currentUser.Reset(), so that Reset call cannot undo them.
            _currentUser.DefaultTemplateHash = signInResult.DefaultTemplateHash;
            _currentUser.DefaultTemplateSize = signInResult.DefaultTemplateSize;
            _currentUser.SyncSessionId = signInResult.SessionId;

            try
            {
                // Both keys come from the server, encryption key first. Any exception here, not
                // only a key error, becomes ErrorServerKey. In that case the user is returned but
                // not stored, while the current user already holds the new values.
                await _keyManager.InitKeyFromServer(KeyType.EncryptionKey, user, password).ConfigureAwait(false);
                await _keyManager.InitKeyFromServer(KeyType.Signing, user, password).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Server authentication: keys not available.");
                return new AuthenticationResult(AuthenticationStatus.ErrorServerKey, user);
            }

            PersistUser(user);

            _logger.Debug("Server authentication: succeeded.");
            return new AuthenticationResult(AuthenticationStatus.Success, user);
        }

        /// <summary>
        /// Resets the shared current-user object, then copies six identity fields into it. The
        /// password copied is the typed plain text, not the stored hash.
        /// </summary>
        private void SetCurrentUser(User user, string password)
        {
            _currentUser.Reset();
            _currentUser.DomainId = user.DomainId;
            _currentUser.DomainName = user.DomainName;
            _currentUser.UserName = user.UserName;
            _currentUser.InterviewerId = user.InterviewerId;
            _currentUser.Password = password;
            _currentUser.IsSupervisor = user.IsSupervisor;
        }

        /// <summary>
        /// Remove then add, so each domain keeps one stored user.
        /// </summary>
        private void PersistUser(User user)
        {
            // The synchronization URL and a UTC timestamp are set right before storing. RemoveUser
            // uses DomainId, which on the server path comes from the sign-in result, so even a
            // freshly built User removes the entry stored under the same domain id.
            user.SynchronizationUrl = _settingsManager.GetApiUri();
            user.LastLogOn = DateTime.UtcNow;
            _usersRepository.RemoveUser(user.DomainId);
            _usersRepository.AddUser(user);
        }
    }
}
