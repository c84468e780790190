/*
 * Loads the signed-in user's signing key and then stores it in two places. The key is decrypted
 * from the user's local signing vault with the supplied password or, when there is no vault,
 * downloaded over the authenticated client session. It is then put on the in-memory current user
 * and written back into the vault through the users repository. Execute keeps a fixed order
 * (obtain key, store in memory, update vault), so a missing current user stops the run before the
 * vault or repository is touched. The file also holds a public extension that throws unless a
 * sign-in result reports a successful server authentication.
 */
using System;
using System.IO;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("ExchangeSigningKey")]
    internal sealed class ExchangeSigningKeyCmdlet : CmdletBase<CmdletParameters.ExchangeKeyParameters>
    {
        private readonly ILogger _log;
        private readonly IUsersRepository _usersRepository;
        private readonly IEncryptionFacade _encryptionFacade;

        public ExchangeSigningKeyCmdlet(ILogger log, IUsersRepository usersRepository, IEncryptionFacade encryptionFacade)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(usersRepository, "usersRepository");
            Ensure.ArgumentNotNull(encryptionFacade, "encryptionFacade");

            this._log = log.ForContext(this.GetType());
            this._usersRepository = usersRepository;
            this._encryptionFacade = encryptionFacade;
        }

        /// <summary>
        /// The user object read here is the same instance that GetSigningKey inspects and
        /// UpdateVault modifies, so its SigningVault is replaced in place before it is saved.
        /// </summary>
        protected override void Execute(CmdletParameters.ExchangeKeyParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            string userPassword = parameters.Password;
            AuthenticationResult authenticationResult = parameters.AuthenticationResult;
            User user = authenticationResult.User;

            // Get signing key
            byte[] signingKey = this.GetSigningKey(authenticationResult, userPassword);

            // Store to memory
            StoreKeyInMemory(signingKey);

            // Update LocalVault
            this.UpdateVault(user, userPassword, signingKey);
        }

        private byte[] GetSigningKey(AuthenticationResult authenticationResult, string password)
        {
            User user = authenticationResult.User;
            this._log.Verbose("Trying to retrieve signing key for user");

            // Only a null or empty SigningVault leads to a network download; any stored vault is
            // decrypted locally and the server is not contacted, whatever the decryption yields.
            if (string.IsNullOrEmpty(user.SigningVault))
            {
                this._log.Verbose("No signing key available locally, get one from the server.");
                return this.GetSigningKeyFromServer(authenticationResult);
            }

            this._log.Verbose("Signing vault present locally, get signing key from signing vault.");
            return this._encryptionFacade.Decrypt(password, user.SigningVault).ToByteArray();
        }

        private byte[] GetSigningKeyFromServer(AuthenticationResult authenticationResult)
        {
            // Check authentication
            EnsureAuthenticatedOnServer(authenticationResult);

            try
            {
                return authenticationResult.ClientSession.DownloadData<byte[]>("SigningKey");
            }
            catch (Exception ex)
            {
                // The inner exception is matched by a substring of its type name, so any type
                // whose name contains FileNotFoundException becomes a
                // ServerCommunicationException; every other failure is rethrown with its original
                // stack trace.
                if (ex.InnerException != null && ex.InnerException.GetType().Name.Contains("FileNotFoundException"))
                {
                    this._log.Error(ex, "Could not communicate with ClientSigningKeyInfoController on backend, does it exist? are we authenticated?");
                    throw new ServerCommunicationException("Could not communicate with Client Signing Key Info Controller on backend.");
                }

                throw;
            }
        }

        private static void EnsureAuthenticatedOnServer(AuthenticationResult authenticationResult)
        {
            if (authenticationResult.Status != CommandStatusCodes.SignInStatusCode.SuccessfulServerAuthentication
                && authenticationResult.Status != CommandStatusCodes.SignInStatusCode.ForcedServerAuthentication)
            {
                throw new ServerAuthenticationRequiredException();
            }
        }

        private void UpdateVault(User user, string password, byte[] signingKey)
        {
            this._log.Verbose("Updating signing vault for user");
            using (MemoryStream stream = new MemoryStream(signingKey))
            {
                // The vault is rewritten on both paths: a downloaded key gets a new vault, and a
                // locally decrypted key is encrypted again with the same password.
                user.SigningVault = this._encryptionFacade.Encrypt(password, stream);
            }

            this._usersRepository.UpdateUser(user);
        }

        private static void StoreKeyInMemory(byte[] signingKey)
        {
            // Throwing here keeps UpdateVault from running, so the repository is not updated when
            // no current user is set.
            if (CurrentUser.Current == null)
            {
                throw new InvalidOperationException("Current user not set, are you authorized correctly? [This should never happen.]");
            }

            CurrentUser.Current.SigningKey = signingKey;
        }
    }

    public static class AuthenticationResultExtensions
    {
        /// <summary>
        /// Unlike the private check above, only SuccessfulServerAuthentication passes here, and a
        /// null result is rejected by Ensure first.
        /// </summary>
        public static void EnsureAuthenticatedOnServer(this AuthenticationResult authenticationResult)
        {
            Ensure.ArgumentNotNull(authenticationResult, "authenticationResult");
            if (authenticationResult.Status != CommandStatusCodes.SignInStatusCode.SuccessfulServerAuthentication)
            {
                throw new ServerAuthenticationRequiredException();
            }
        }
    }
}
