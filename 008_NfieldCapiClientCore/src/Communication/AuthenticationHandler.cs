/*
 * Signs a user in either against locally stored credentials or against the server through the
 * client session. On success it stores the user locally, sets CurrentUser.Current and clears the
 * web view cache. Authenticate picks the path, and the local path hands over to the server when
 * the user is unknown or flagged for server sign-in, so both successful paths end in the same
 * persist-and-set steps. Every outcome is wrapped in an AuthenticationResult holding the status,
 * the user and the shared client session. InvalidateLocalUser and MarkForceServerSync empty
 * CurrentUser and change the stored record that steers the next sign-in.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using TordeRia;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.UI;
using Serilog;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using TordeRia.Utilities;

namespace Nfield.Capi.Client.Core.Communication
{
    [Binding(typeof(IAuthenticationHandler))]
    public class AuthenticationHandler : IAuthenticationHandler
    {
        private readonly ILogger _logger;
        private readonly IUsersRepository _usersRepository;
        private readonly IWebViewCacheCleaner _webViewCacheCleaner;
        private readonly IApplicationSettings _applicationSettings;
        /// <summary>
        /// Taken once from the provider in the constructor, so a session the provider creates later
        /// is not seen here; every result carries this same instance.
        /// </summary>
        private readonly IClientSession _clientSession;
        /// <summary>
        /// Created here rather than injected; this one instance writes hashes on server sign-in and
        /// checks them on local sign-in.
        /// </summary>
        private readonly IPasswordHasher _passwordHasher;

        public AuthenticationHandler(
            ILogger logger,
            IApplicationSettings applicationSettings,
            IClientSessionProvider clientSessionProvider,
            IUsersRepository usersRepository,
            IWebViewCacheCleaner webViewCacheCleaner)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(applicationSettings, "applicationSettings");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");
            Ensure.ArgumentNotNull(usersRepository, "usersRepository");
            Ensure.ArgumentNotNull(webViewCacheCleaner, "webViewCacheCleaner");

            _logger = logger.ForContext(this.GetType());
            _applicationSettings = applicationSettings;
            _clientSession = clientSessionProvider.CurrentSession;
            _usersRepository = usersRepository;
            _webViewCacheCleaner = webViewCacheCleaner;
            _passwordHasher = new PasswordHasher();
        }

        /// <summary>
        /// With signInToLocalApp false, local credentials are never looked at; with true, the
        /// server is still reached when no usable local user exists.
        /// </summary>
        public AuthenticationResult Authenticate(string domainName, string userName, string password, bool signInToLocalApp)
        {
            if (signInToLocalApp)
            {
                return AuthenticateToLocalApp(domainName, userName, password);
            }

            return AuthenticateToServer(domainName, userName, password);
        }

        /// <summary>
        /// Local success needs a stored user without the server flag and a matching hash; the first
        /// two failures hand over to the server, while a wrong password does not.
        /// </summary>
        public AuthenticationResult AuthenticateToLocalApp(string domainName, string userName, string password)
        {
            _logger
                .WithCustomProperty("Username", userName)
                .Verbose("Local authentication: initiated for user");

            // Null here also covers lookups that threw ArgumentException, so such input falls
            // through to server sign-in.
            User localUser = FindLocalUser(domainName, userName);

            if (localUser == null)
            {
                _logger.Verbose("Local authentication: user not found, trying server.");
                return AuthenticateToServer(domainName, userName, password);
            }

            // This flag is set by MarkForceServerSync, and passing true makes a successful server
            // sign-in report ForcedServerAuthentication.
            if (localUser.NeedsServerAuthentication)
            {
                _logger.Verbose("Local authentication: user is forced to sync with the server, trying server.");
                return AuthenticateToServer(domainName, userName, password, true);
            }

            // Recomputes the hash from the typed password and the stored salt; a mismatch returns
            // UnsuccessfulAppAuthentication with the stored user, leaving stored state and
            // CurrentUser untouched.
            if (_passwordHasher.HashPassword(password, localUser.Salt) != localUser.Hash)
            {
                _logger.Error("Local authentication: credentials invalid.");
                return new AuthenticationResult(_clientSession, CommandStatusCodes.SignInStatusCode.UnsuccessfulAppAuthentication, localUser);
            }

            // Refreshes SynchronizationUrl and LastLogOn on the stored record before CurrentUser
            // is replaced.
            PersistUserInLocalDatabase(localUser);

            // CurrentUser keeps the plain password; unlike the server path, no DefaultTemplateHash
            // is set here.
            CurrentUser.Current = new CurrentUser
            {
                DomainId = localUser.DomainId,
                DomainName = localUser.DomainName,
                UserName = localUser.UserName,
                InterviewerId = localUser.InterviewerId,
                Password = password,
                IsSupervisor = localUser.IsSupervisor
            };

            _webViewCacheCleaner.ClearWebViewCache();

            _logger.Debug("Local authentication: succeeded.");
            return CreateAuthenticationResult(CommandStatusCodes.SignInStatusCode.SuccessfulAppAuthentication, localUser);
        }

        /// <summary>
        /// Prefers a record stored for the current synchronization URI and falls back to one
        /// matched on domain and user name alone; an ArgumentException from either lookup is
        /// swallowed and yields null.
        /// </summary>
        private User FindLocalUser(string domainName, string userName)
        {
            User localUser = null;
            var syncUri = _applicationSettings.SynchronizationUri;
            try
            {
                localUser = _usersRepository.FindUser(domainName, userName, syncUri) ?? _usersRepository.FindUser(domainName, userName);
            }
            catch (ArgumentException)
            {
            }
            return localUser;
        }

        /// <summary>
        /// Only the three caught exceptions become status results; anything else from SignIn, such
        /// as its InvalidOperationException for an empty reply or ClientSessionCanceledException,
        /// reaches the caller.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        public AuthenticationResult AuthenticateToServer(string domainName, string userName, string password, bool forcedServerAuthentication = false)
        {
            _logger
                .WithCustomProperty("Username", userName)
                .Verbose("Server authentication: initiated.", userName);

            ServerData.SignInData signInData;

            try
            {
                // SignIn turns rejecting status codes into the exceptions caught below.
                signInData = _clientSession.SignIn(domainName, userName, password, _applicationSettings.VersionName);
            }
            catch (System.Security.Authentication.AuthenticationException)
            {
                _logger.Error("Server authentication: server could not verify credentials.");
                // A server rejection reports the same UnsuccessfulAppAuthentication status as a
                // local password mismatch, but with no user.
                return CreateAuthenticationResult(CommandStatusCodes.SignInStatusCode.UnsuccessfulAppAuthentication, null);
            }
            catch (ClientVersionException)
            {
                _logger
                    .WithCustomProperty("VersionNumber", _applicationSettings.VersionNumber)
                    .Error("Server authentication: client version too low");
                return CreateAuthenticationResult(CommandStatusCodes.SignInStatusCode.VersionTooLow, null);
            }
            catch (DomainInactiveException)
            {
                _logger
                    .WithCustomProperty("DomainName", domainName)
                    .Error("Domain is inactive");
                return CreateAuthenticationResult(CommandStatusCodes.SignInStatusCode.DomainInactive, null);
            }

            // A fresh salt on every successful server sign-in, so the stored hash changes each
            // time and a later local check accepts only the password last used online.
            var saltedHash = _passwordHasher.GenerateSalt();

            // The record is rebuilt from the server reply and the typed credentials, not merged
            // with any earlier local record.
            var localUser = new User
            {
                DomainId = signInData.DomainId,
                DomainName = domainName,
                InterviewerId = signInData.InterviewerId,
                UserName = userName,
                Salt = saltedHash,
                Hash = _passwordHasher.HashPassword(password, saltedHash),
                IsSupervisor = signInData.IsSupervisor
            };

            PersistUserInLocalDatabase(localUser);

            CurrentUser.Current = new CurrentUser
            {
                DomainId = localUser.DomainId,
                DomainName = localUser.DomainName,
                UserName = localUser.UserName,
                InterviewerId = localUser.InterviewerId,
                Password = password,
                DefaultTemplateHash = signInData.DefaultTemplateHash,
                IsSupervisor = localUser.IsSupervisor
            };

            _webViewCacheCleaner.ClearWebViewCache();

            _logger.Debug("Server authentication: succeeded.");

            // True only when the local path found the user flagged for server sign-in.
            if (forcedServerAuthentication)
            {
                return CreateAuthenticationResult(CommandStatusCodes.SignInStatusCode.ForcedServerAuthentication, localUser);
            }

            return CreateAuthenticationResult(CommandStatusCodes.SignInStatusCode.SuccessfulServerAuthentication, localUser);
        }

        /// <summary>
        /// Removes the stored record by the user's DomainId and resets CurrentUser to an empty
        /// instance.
        /// </summary>
        public void InvalidateLocalUser(User user)
        {
            Ensure.ArgumentNotNull(user, "user");

            _usersRepository.RemoveUser(user.DomainId);

            CurrentUser.Current = new CurrentUser(); 
        }

        /// <summary>
        /// Persists NeedsServerAuthentication so this user's next local sign-in goes to the server
        /// with forcedServerAuthentication true; CurrentUser is emptied at once.
        /// </summary>
        public void MarkForceServerSync(User user)
        {
            Ensure.ArgumentNotNull(user, "user");

            user.NeedsServerAuthentication = true;

            _usersRepository.UpdateUser(user);

            CurrentUser.Current = new CurrentUser(); 
        }

        /// <summary>
        /// Stamps the current synchronization URI and UTC time, then removes whatever is stored
        /// under the same DomainId before adding, so a repeat sign-in replaces the record instead
        /// of adding a second one.
        /// </summary>
        private void PersistUserInLocalDatabase(User user)
        {
            user.SynchronizationUrl = _applicationSettings.SynchronizationUri;
            user.LastLogOn = DateTime.UtcNow;
            _logger.Verbose("Persisting user state as part of authentication.");
            _usersRepository.RemoveUser(user.DomainId);
            _usersRepository.AddUser(user);
        }

        private AuthenticationResult CreateAuthenticationResult(CommandStatusCodes.SignInStatusCode signInStatusCode, User user)
        {
            return new AuthenticationResult(_clientSession, signInStatusCode, user);
        }
    }

    /// <summary>
    /// Immutable outcome of a sign-in attempt; User is null for server-side failures and holds the
    /// stored user on a local password mismatch.
    /// </summary>
    public class AuthenticationResult
    {
        public CommandStatusCodes.SignInStatusCode Status { get; private set; }

        public User User { get; private set; }

        public IClientSession ClientSession { get; private set; }

        public AuthenticationResult(IClientSession clientSession, CommandStatusCodes.SignInStatusCode status, User user)
        {
            this.ClientSession = clientSession;
            this.Status = status;
            this.User = user;
        }
    }
}
