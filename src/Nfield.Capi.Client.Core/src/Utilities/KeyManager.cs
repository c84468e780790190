/*
 * Loads a user's signing or encryption key, either by decrypting the vault stored on the user
 * record with the password or by fetching it from the backend. Either way it installs the key on
 * the current user and encrypts it again with the password into the matching vault field, then
 * saves the user through the users repository. InitKey and InitKeyFromServer only pick the private
 * routine by key type. The encryption-key path also initializes the domain database with the key.
 * The server path first maps the domain to a local database id.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Utilities
{
    [BindingAttribute(typeof(IKeyManager))]
    public class KeyManager : IKeyManager
    {
        private readonly ILogger _log;
        private readonly IUsersRepository _usersRepository;
        private readonly IEncryptionFacade _encryptionFacade;
        private readonly ISigningKeyClient _signingKeyClient;
        private readonly IJsonConverter _jsonConvert;
        private readonly IDomainsRepository _domainsRepository;
        private readonly IDatabaseRegistry _databaseRegistry;
        private readonly IClientDbInfoClient _clientDbInfoClient;
        /// <summary>
        /// Shared session user: both Save methods refuse to run while its UserName is null, and
        /// they store the loaded key on it before anything is persisted.
        /// </summary>
        private readonly ICurrentUser _currentUser;

        public KeyManager(ILogger log, IUsersRepository usersRepository, IEncryptionFacade encryptionFacade, ISigningKeyClient signingKeyClient, IJsonConverter jsonConvert, IDomainsRepository domainsRepository, IDatabaseRegistry databaseRegistry, IClientDbInfoClient clientDbInfoClient,  ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            Ensure.ArgumentNotNull(usersRepository, nameof(usersRepository));
            Ensure.ArgumentNotNull(encryptionFacade, nameof(encryptionFacade));
            Ensure.ArgumentNotNull(signingKeyClient, nameof(signingKeyClient));
            Ensure.ArgumentNotNull(jsonConvert, nameof(jsonConvert));
            Ensure.ArgumentNotNull(domainsRepository, nameof(domainsRepository));
            Ensure.ArgumentNotNull(databaseRegistry, nameof(databaseRegistry));
            Ensure.ArgumentNotNull(clientDbInfoClient, nameof(clientDbInfoClient));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _log = log.ForContext(GetType());
            _usersRepository = usersRepository;
            _encryptionFacade = encryptionFacade;
            _signingKeyClient = signingKeyClient;
            _jsonConvert = jsonConvert;
            _domainsRepository = domainsRepository;
            _databaseRegistry = databaseRegistry;
            _clientDbInfoClient = clientDbInfoClient;
            _currentUser = currentUser;
        }

        /// <summary>
        /// Local route: rebuilds the key from the vault on the user record, which needs the same
        /// password that wrote it. Key types other than the two handled fall through and nothing
        /// happens.
        /// </summary>
        public void InitKey(KeyType keyType, User user, string password)
        {
            Ensure.ArgumentNotNull(user, nameof(user));
            Ensure.ArgumentNotNull(password, nameof(password));
            switch (keyType)
            {
                case KeyType.Signing:
                    InitSigningKey(user, password);
                    break;
                case KeyType.EncryptionKey:
                    InitEncryptionKey(user, password);
                    break;
            }
        }

        /// <summary>
        /// Server route: the same dispatch as InitKey, but the key comes from a backend client.
        /// Unhandled key types return a completed task without doing anything.
        /// </summary>
        public async Task InitKeyFromServer(KeyType keyType, User user, string password)
        {
            Ensure.ArgumentNotNull(user, nameof(user));
            Ensure.ArgumentNotNull(password, nameof(password));
            switch (keyType)
            {
                case KeyType.Signing:
                    await InitSigningKeyFromServerAsync(user, password).ConfigureAwait(false);
                    break;
                case KeyType.EncryptionKey:
                    await InitEncryptionKeyFromServerAsync(user, password).ConfigureAwait(false);
                    break;
            }
        }

        private void InitEncryptionKey(User user, string password)
        {
            _log.WithCustomProperty("InterviewerId", user.InterviewerId).Information("Trying to retrieve domain encryption key for user");
            // A null or empty vault means no encryption key was saved for this user. KeyException
            // is thrown before any decrypt attempt is made.
            if (string.IsNullOrEmpty(user.Vault))
            {
                _log.Debug("No encryption key available locally");
                throw new KeyException("No encryption key available locally");
            }
            
            _log.Debug("Vault present locally, getting encryption key from vault.");

            // The vault holds the key as UTF-8 text, matching SaveEncryptionKey, which encodes it
            // with UTF-8 before encrypting.
            var decryptedStream = _encryptionFacade.Decrypt(password, user.Vault);
            var key = decryptedStream.ToString(Encoding.UTF8);

            // Saving again rewrites the vault from the decrypted key with the same password and
            // updates the user record.
            SaveEncryptionKey(user, password, key);
        }

        private async Task InitEncryptionKeyFromServerAsync(User user, string password)
        {
            string dbInfo;
            // Resolved before the request and outside the try block. A domain missing locally is
            // therefore stored with a fresh id even if the request fails, and repository errors
            // are not wrapped in KeyException.
            var databaseId = GetDomainDatabaseId(user.DomainId);
            try
            {
                var response = await _clientDbInfoClient.GetAsync(databaseId).ConfigureAwait(false);
                using (var dbInfoStream = response.Stream)
                using (var reader = new StreamReader(dbInfoStream))
                {
                    // The body arrives as a quoted string, so surrounding double quotes are
                    // trimmed; for example "k1" in quotes becomes k1.
                    dbInfo = (await reader.ReadToEndAsync().ConfigureAwait(false))?.Trim('\"');
                    reader.Close();
                    dbInfoStream.Close();

                }
            }
            catch (System.Exception ex)
            {
                // Any failure here, whether transport, authentication or reading, is logged with
                // the full exception and rethrown as KeyException carrying only the message.
                _log.Error(ex, "Could not communicate with ClientDbInfoController on backend, does it exist? are we authenticated?");

                throw new KeyException(ex.Message);
            }

            SaveEncryptionKey(user, password, dbInfo);
        }

        private void InitSigningKey(User user, string password)
        {
            _log.Information("Trying to retrieve signing key for user");
            
            if (string.IsNullOrEmpty(user.SigningVault))
            {
                _log.Debug("No signing key available locally, get one from the server.");
                throw new KeyException("No signing key available locally, get one from the server.");
            }
            _log.Debug("Signing vault present locally, get signing key from signing vault.");

            // The decrypted bytes are used as the raw signing key, the same bytes SaveSigningKey
            // encrypts, so no text decoding is involved.
            var signingKey = _encryptionFacade.Decrypt(password, user.SigningVault).ToByteArray();
            SaveSigningKey(user, password, signingKey);
        }

        private async Task InitSigningKeyFromServerAsync(User user, string password)
        {
            byte[] signingKey;
            try
            {
                var response = await _signingKeyClient.GetSigningKeyAsync().ConfigureAwait(false);
                using (var streamFromServer = response.Stream)
                using (var reader = new StreamReader(streamFromServer))
                {
                    var readString = await reader.ReadToEndAsync().ConfigureAwait(false);
                    // The server body is JSON deserialized straight to a byte array. A body that
                    // doesn't parse ends up in the catch below as KeyException.
                    signingKey = _jsonConvert.DeserializeObject<byte[]>(readString);
                }
            }
            catch (System.Exception ex)
            {
                _log.Error(ex, "Could not communicate with ClientSigningKeyInfoController on backend, does it exist? are we authenticated?");

                throw new KeyException(ex.Message);
            }

            SaveSigningKey(user, password, signingKey);
        }

        private void SaveEncryptionKey(User user, string password, string key)
        {
            // Without a current user the key is neither installed nor persisted.
            if (_currentUser.UserName == null)
            {
                throw new KeyException("Current user not set, are you authorized correctly? [This should never happen.]");
            }

            // The order matters. The key is set on the current user and the domain database is
            // initialized with it before the vault is rewritten. If InitializeDomainDatabase
            // throws, _currentUser already holds the key but the user record keeps its old vault.
            _currentUser.EncryptionKey = key;
            _log.Debug("Ensuring domain database exists.");
            _databaseRegistry.InitializeDomainDatabase(user.DomainId, key);
            _log.WithCustomProperty("InterviewerId", user.InterviewerId).Information("Updating encryption key vault for user");
            // Encoded with UTF-8 so that InitEncryptionKey can decode it with the same encoding.
            using (var stream = key.ToStream(Encoding.UTF8))
            {
                user.Vault = _encryptionFacade.Encrypt(password, stream);
            }

            // Persists the new vault; until this call the change exists only on the passed User
            // object.
            _usersRepository.UpdateUser(user);
        }

        private void SaveSigningKey(User user, string password, byte[] key)
        {
            if (_currentUser.UserName == null)
            {
                throw new KeyException("Current user not set, are you authorized correctly? [This should never happen.]");
            }
            // Unlike SaveEncryptionKey, there is no database step. The raw bytes go straight into
            // the signing vault.
            _currentUser.SetSigningKey(key);         
            _log.WithCustomProperty("InterviewerId", user.InterviewerId).Information("Updating Signing key for user");
            using (var stream = new MemoryStream(key))
            {
                user.SigningVault = _encryptionFacade.Encrypt(password, stream);
            }

            _usersRepository.UpdateUser(user);
        }

        /// <summary>
        /// Maps a domain to its local database id, creating and storing one on first use. For
        /// example, a domain with no stored record gets a new Guid string, and later calls return
        /// that same value from the repository.
        /// </summary>
        private string GetDomainDatabaseId(string domainId)
        {
            _log.Debug("Get domain database id");
            var domainDetails = _domainsRepository.FindDomain(domainId);
            if (domainDetails == null)
            {
                _log.Debug("Domain database id not present locally, generating a new one.");
                domainDetails = new Domain() { DomainId = domainId, DatabaseId = System.Guid.NewGuid().ToString() };
                _domainsRepository.StoreDomain(domainDetails);
            }
            return domainDetails.DatabaseId;
        }
    }
}
