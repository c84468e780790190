/*
 * Obtains the domain encryption key for a signing-in user and puts it to use: the key is placed on
 * the current user, passed to the database registry to initialize the domain database, and
 * re-encrypted with the password into the user's vault, which is then saved. The key comes from
 * decrypting the user's existing vault with the password. When the user has no vault, it comes
 * instead from the server, under a per-domain database id that is created and stored locally if
 * the domains repository has none. Retrieving it from the server requires a server-authenticated
 * sign-in status.
 */
using TordeRia;
using TordeRia.Logging;
using TordeRia.Nfield;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandStatusCodes;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using System;
using System.Text;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("ExchangeEncryptionKey")]
    internal sealed class ExchangeEncryptionKeyCmdlet : CmdletBase<ExchangeKeyParameters>
    {
        private readonly ILogger _log;
        private readonly IDomainsRepository _domainsRepository;
        private readonly IUsersRepository _usersRepository;
        private readonly IDatabaseRegistry _databaseRegistry;
        private readonly IEncryptionFacade _encryptionFacade;


        public ExchangeEncryptionKeyCmdlet(ILogger log, IDomainsRepository domainsRepository, IUsersRepository usersRepository, IDatabaseRegistry databaseRegistry, IEncryptionFacade encryptionFacade)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(domainsRepository, "domainsRepository");
            Ensure.ArgumentNotNull(usersRepository, "usersRepository");
            Ensure.ArgumentNotNull(databaseRegistry, "databaseRegistry");
            Ensure.ArgumentNotNull(encryptionFacade, "encryptionFacade");

            _log = log.ForContext(GetType());
            _domainsRepository = domainsRepository;
            _usersRepository = usersRepository;
            _databaseRegistry = databaseRegistry;
            _encryptionFacade = encryptionFacade;
        }


        protected override void Execute(ExchangeKeyParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");

            var password = parameters.Password;
            var authenticationResult = parameters.AuthenticationResult;
            var user = authenticationResult.User;

            var encryptionKey = GetDomainEncryptionKey(authenticationResult, password);

            // After a successful run the vault is always rewritten, even when the key was just
            // taken from it, so the saved vault is encrypted with the password given in this call.
            StoreEncryptionKeyInMemory(encryptionKey);
            EnsureDomainDatabaseExists(user.DomainId, encryptionKey);
            UpdateVault(user, password, encryptionKey);
        }


        private string GetDomainEncryptionKey(AuthenticationResult authenticationResult, string password)
        {
            var user = authenticationResult.User;
            _log.WithCustomProperty("InterviewerId",user.InterviewerId).Verbose("Trying to retrieve domain encryption key for user");

            string encryptionKey;

            // A null or empty vault string is treated as no key stored locally.
            if (string.IsNullOrEmpty(user.Vault))
            {
                _log.Verbose("No encryption key available locally, getting one from the server.");
                
                var databaseId = GetDomainDatabaseId(user.DomainId);
                encryptionKey = GetEncryptionKeyFromServer(authenticationResult, databaseId);
            }
            else
            {
                _log.Verbose("Vault present locally, getting encryption key from vault.");

                // UpdateVault writes the vault from the key's UTF-8 bytes, so decoding with UTF-8
                // restores the same string.
                encryptionKey = _encryptionFacade.Decrypt(password, user.Vault).ToString(Encoding.UTF8);
            }

            return encryptionKey;
        }

        private string GetDomainDatabaseId(string domainId)
        {
             _log.Verbose("Get domain database id");

            var domain = _domainsRepository.FindDomain(domainId);

            // The new id is stored before the server is asked, so if the download then fails, the
            // same id is reused on the next attempt.
            if (domain == null)
            {
                _log.Verbose("Domain database id not present locally, generating a new one.");

                domain = new Domain
                {
                    DomainId = domainId,
                    DatabaseId = Guid.NewGuid().ToString()
                };

                _domainsRepository.StoreDomain(domain);
            }
            return domain.DatabaseId;
        }

        private string GetEncryptionKeyFromServer(AuthenticationResult authenticationResult, string databaseId)
        {
            EnsureAuthenticatedOnServer(authenticationResult);
            try
            {
                return authenticationResult.ClientSession.DownloadData<string>("ClientDbInfo/" + databaseId);
            }
            catch (Exception exception)
            {
                // The inner exception is matched by type name only, so any type whose name
                // contains FileNotFoundException counts; that case becomes a
                // ServerCommunicationException, and every other failure is rethrown unchanged.
                if (exception.InnerException != null && exception.InnerException.GetType().Name.Contains("FileNotFoundException"))
                {
                    _log.Error(exception, "Could not communicate with ClientDbInfoController on backend, does it exist? are we authenticated?");
                    throw new ServerCommunicationException("Could not communicate with Client Db Info Controller on backend.");
                }
                throw;
            }
        }


        private static void EnsureAuthenticatedOnServer(AuthenticationResult authenticationResult)
        {
            // Only the two server authentication statuses allow the download; any other status
            // throws ServerAuthenticationRequiredException before a request is made.
            if (authenticationResult.Status != SignInStatusCode.SuccessfulServerAuthentication && authenticationResult.Status != SignInStatusCode.ForcedServerAuthentication)
            {
                throw new ServerAuthenticationRequiredException();
            }

        }

        private void EnsureDomainDatabaseExists(string domainId, string encryptionKey)
        {
            _log.Verbose("Ensuring domain database exists.");
            _databaseRegistry.InitializeDomainDatabase(domainId, encryptionKey);
        }

        private void UpdateVault(User user, string password, string encryptionKey)
        {
            _log.WithCustomProperty("InterviewerId", user.InterviewerId).Verbose("Updating encryption key vault for user");

            // The key string becomes a UTF-8 stream for encryption, and that stream is disposed
            // once the vault string is produced; the user record is saved only after the vault is
            // set.
            using (var stream = encryptionKey.ToStream(Encoding.UTF8))
            {
                user.Vault = _encryptionFacade.Encrypt(password, stream);
            }
            _usersRepository.UpdateUser(user);
        }

        private static void StoreEncryptionKeyInMemory(string encryptionKey)
        {
            // Without a current user the key cannot be recorded, and the call fails before the
            // domain database or the vault is touched.
            if (CurrentUser.Current == null)
            {
                throw new InvalidOperationException("Current user not set, are you authorized correctly? [This should never happen.]");
            }

            CurrentUser.Current.EncryptionKey = encryptionKey;
        }
    }
}
