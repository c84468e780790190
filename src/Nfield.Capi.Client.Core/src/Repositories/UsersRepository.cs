/*
 * Keeps user records in the Users table of the master database, opening a new connection for each
 * call. Lookups build users through CreateUserFromReader, which reads columns by name and turns a
 * stored sync URL string into a Uri. FindUser compares domain, user name and sync URL
 * case-insensitively in code, while the other queries filter in SQL by DomainId, interviewer id or
 * LastLogOn. AddUser, UpdateUser and RemoveUser key rows on DomainId and log the affected row
 * count; updates and deletes also flag counts other than one.
 */
using System;
using System.Data;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using TordeRia.Utilities;
using Serilog;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Extensions;

namespace Nfield.Capi.Client.Core.Repositories
{
    [Binding(typeof(IUsersRepository))]
    public class UsersRepository : RepositoryBase, IUsersRepository
    {
        /// <summary>
        /// Every query and write in this class goes through this for its reader or row count.
        /// </summary>
        private readonly ICapiRepositoryRetry _retry;

        public UsersRepository(ILogger logger, IDatabaseRegistry databaseRegistry, ICapiRepositoryRetry retry) : base(logger, databaseRegistry)
        {
            Ensure.ArgumentNotNull(retry, "retry");

            _retry = retry;
        }

        /// <summary>
        /// Reads the whole table and matches rows in memory, so domain and user names compare
        /// case-insensitively; for example, domain demo matches a stored DEMO. With a syncUrl, the
        /// stored URL must equal its AbsoluteUri, ignoring case; without one, only a row whose
        /// column at ordinal 2 is null or empty matches. Returns the first matching row, or null
        /// when none does. Domain and user name may not be null or empty.
        /// </summary>
        public User FindUser(string domainName, string userName, Uri syncUrl)
        {
            Ensure.ArgumentNotNullOrEmptyString(domainName, "domainName");
            Ensure.ArgumentNotNullOrEmptyString(userName, "userName");

            User result = null;
            string domainId = null;

            // Users live in the master database, not the per-domain database that sync history
            // uses.
            using (var connection = DatabaseRegistry.MasterDatabase.CreateAndOpenConnection())
            {

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        SELECT
                            *
                        FROM
                            Users";

                    using (IDataReader reader = _retry.RetryReader(command))
                    {
                        var upperDomainName = domainName.ToUpperInvariant();
                        var upperUserName = userName.ToUpperInvariant();
                        // Upper-cased once, outside the loop; null when no URL was given, in which
                        // case the other branch is used.
                        var requestedSyncUrl = syncUrl != null ? syncUrl.AbsoluteUri.ToUpperInvariant() : null;

                        while (reader.Read())
                        {
                            // ToString on a null column yields an empty string rather than
                            // throwing, so such rows simply fail to match a non-empty name.
                            if (reader["DomainName"].ToString().ToUpperInvariant() == upperDomainName &&
                                reader["UserName"].ToString().ToUpperInvariant() == upperUserName)
                            {
                                if(syncUrl != null)
                                {
                                    if (reader["SynchronizationUrl"].ToString().ToUpperInvariant() == requestedSyncUrl)
                                        domainId = reader["DomainId"].ToString();
                                }
                                else
                                {
                                    // Ordinal 2 of SELECT * depends on the table's column order,
                                    // unlike the name-based reads around it.
                                    if (string.IsNullOrEmpty(reader.GetStringColumn(2)))
                                        domainId = reader["DomainId"].ToString();
                                }

                            }

                            // domainId is set only on the row that matched, so the user built and
                            // returned comes from the current row, and the scan stops at the first
                            // hit.
                            if (!string.IsNullOrEmpty(domainId))
                            {
                                result = CreateUserFromReader(reader);
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The user with this domain and interviewer id, stored under another sync URL, now gets
        /// syncUrl; null when there is no such user.
        /// </summary>
        public User FindEquivalentUserAndUpdateUrl(string domainId, string interviewerId, Uri syncUrl)
        {
            // All three arguments are required. The first row with the given DomainId and
            // InterviewerId is returned, and the URL is rewritten only when such a row exists.
            Ensure.ArgumentNotNullOrEmptyString(domainId, "domainId");
            Ensure.ArgumentNotNullOrEmptyString(interviewerId, "interviewerId");
            Ensure.ArgumentNotNull(syncUrl, "syncUrl");

            User result = null;

            using (var connection = DatabaseRegistry.MasterDatabase.CreateAndOpenConnection())
            {

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = "SELECT * FROM Users WHERE DomainId = @domainId AND InterviewerId = @interviewerId";
                    command.AddInputParameter("domainId", domainId, DbType.String);
                    command.AddInputParameter("interviewerId", interviewerId, DbType.String);

                    using (IDataReader reader = _retry.RetryReader(command))
                    {
                        // If several rows share the pair, only the first one read is used.
                        if (reader.Read())
                        {
                            result = CreateUserFromReader(reader);
                        }
                    }
                }

                // The update filters on DomainId alone, so every row of that domain gets the new
                // URL, whatever its interviewer. The returned object is then set to match, without
                // a re-read.
                if (result != null)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = "UPDATE Users SET SynchronizationUrl = @syncUrl WHERE DomainId = @domainId";
                        command.AddInputParameter("syncUrl", syncUrl.AbsoluteUri, DbType.String);
                        command.AddInputParameter("domainId", domainId, DbType.String);
                        _retry.RetryNonQuery(command);
                    }

                    result.SynchronizationUrl = syncUrl;
                }
            }

            return result;
        }

        public void AddUser(User user)
        {
            // Inserts a new row with every column except NeedsServerAuthentication, which is left
            // to the table. user.SynchronizationUrl must be non-null, because its AbsoluteUri is
            // read for the insert.
            Ensure.ArgumentNotNull(user, "user");

            using (var connection = DatabaseRegistry.MasterDatabase.CreateAndOpenConnection())
            {

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        INSERT INTO
                            Users
                        (
                            DomainId,
                            DomainName,
                            SynchronizationUrl,
                            UserName,
                            InterviewerId,
                            Hash,
                            Salt,
                            Vault,
                            SigningVault,
                            LastLogOn,
                            IsSupervisor)
                        VALUES (
                            @domainId,
                            @domainName,
                            @syncUrl,
                            @userName,
                            @interviewerId,
                            @hash,
                            @salt,
                            @vault,
                            @signingVault,
                            @lastLogOn,
                            @IsSupervisor)";
                    command.AddInputParameter("domainId", user.DomainId, DbType.String);
                    command.AddInputParameter("domainName", user.DomainName, DbType.String);
                    command.AddInputParameter("userName", user.UserName, DbType.String);
                    command.AddInputParameter("syncUrl", user.SynchronizationUrl.AbsoluteUri, DbType.String);
                    command.AddInputParameter("interviewerId", user.InterviewerId, DbType.String);
                    command.AddInputParameter("hash", user.Hash, DbType.String);
                    command.AddInputParameter("salt", user.Salt, DbType.String);
                    command.AddInputParameter("vault", user.Vault, DbType.String);
                    command.AddInputParameter("signingVault", user.SigningVault, DbType.String);
                    // LastLogOn is bound as DateTime here and in UpdateUser; LastSignedInUser
                    // orders by this column.
                    command.AddInputParameter("lastLogOn", user.LastLogOn, DbType.DateTime);
                    command.AddInputParameter("IsSupervisor", user.IsSupervisor, DbType.Boolean);

                    // The insert count is logged at debug level, with no check on its value.
                    var numberOfRowsInserted = _retry.RetryNonQuery(command);
                    Log.WithCustomProperty("Username", user.UserName).WithCustomProperty("Count", numberOfRowsInserted).Debug("Users inserted");
                }
            }
        }

        public void RemoveUser(string domainId)
        {
            Ensure.ArgumentNotNullOrEmptyString(domainId, "domainId");

            using (var connection = DatabaseRegistry.MasterDatabase.CreateAndOpenConnection())
            {

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        DELETE FROM
                            Users
                        WHERE
                            DomainId = @domainId";
                    // Builds the parameter through RepositoryUtils.CreateParameter and adds it
                    // directly, rather than through AddInputParameter as the other methods do.
                    command.Parameters.Add(RepositoryUtils.CreateParameter("domainId", domainId, DbType.String, ParameterDirection.Input, command));

                    var numberOfRowsDeleted = _retry.RetryNonQuery(command);
                    Log.WithCustomProperty("Count", numberOfRowsDeleted).Debug("Users deleted");

                    // Zero or several deleted rows are logged at debug level only, and nothing is
                    // raised to the caller.
                    if (numberOfRowsDeleted != 1)
                        Log.WithCustomProperty("Count", numberOfRowsDeleted).Debug("Unexpected number of users deleted");
                }
            }
        }

        /// <summary>
        /// Returns the user with the latest LastLogOn, or null when the table is empty; ties fall
        /// to whatever order the database returns.
        /// </summary>
        public User LastSignedInUser
        {
            get
            {
                User result = null;

                using (var connection = DatabaseRegistry.MasterDatabase.CreateAndOpenConnection())
                {

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = @"
                            SELECT
                                *
                            FROM
                                Users
                            ORDER BY
                                LastLogOn DESC
                            LIMIT 1";

                        using (IDataReader reader = _retry.RetryReader(command))
                        {
                            if (reader.Read())
                            {
                                result = CreateUserFromReader(reader);
                            }
                        }
                    }
                }

                return result;
            }
        }

        public void UpdateUser(User user)
        {
            // Rewrites the credential, vault, logon and authentication fields of the row with
            // user.DomainId; DomainName, UserName, SynchronizationUrl and IsSupervisor are not
            // changed here.
            Ensure.ArgumentNotNull(user, "user");

            using (var connection = DatabaseRegistry.MasterDatabase.CreateAndOpenConnection())
            {

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = @"
                        UPDATE
                            Users
                        SET
                            InterviewerId = @interviewerId,
                            Hash = @hash,
                            Salt = @salt,
                            Vault = @vault,
                            SigningVault = @signingVault,
                            LastLogOn = @lastLogOn,
                            NeedsServerAuthentication = @needsServerAuthentication
                        WHERE
                            DomainId = @domainId";
                    command.AddInputParameter("domainId", user.DomainId, DbType.String);
                    command.AddInputParameter("interviewerId", user.InterviewerId, DbType.String);
                    command.AddInputParameter("hash", user.Hash, DbType.String);
                    command.AddInputParameter("salt", user.Salt, DbType.String);
                    command.AddInputParameter("vault", user.Vault, DbType.String);
                    command.AddInputParameter("signingVault", user.SigningVault, DbType.String);
                    command.AddInputParameter("lastLogOn", user.LastLogOn, DbType.DateTime);
                    command.AddInputParameter("needsServerAuthentication", user.NeedsServerAuthentication, DbType.Boolean);

                    var numberOfRowsUpdated = _retry.RetryNonQuery(command);
                    Log.WithCustomProperty("Username", user.UserName).WithCustomProperty("Count", numberOfRowsUpdated).Debug("Users updated");

                    // Zero rows, as when no row has that DomainId, or more than one row are logged
                    // as errors, but the method still returns normally.
                    if (numberOfRowsUpdated != 1)
                        Log.WithCustomProperty("Username", user.UserName).WithCustomProperty("Count", numberOfRowsUpdated).Error("Unexpected number of user updates");
                }
            }
        }

        /// <summary>
        /// Reads columns by name, so it works with the SELECT * queries above whatever the column
        /// order. A null or empty stored URL becomes a null SynchronizationUrl. Any other text goes
        /// to the Uri constructor, which throws if it is not a valid absolute URI.
        /// </summary>
        private static User CreateUserFromReader(IDataReader reader)
        {
            var synchronizationUri = reader.GetStringColumn(reader.GetOrdinal("SynchronizationUrl"));
            Uri syncUrl = null;

            if (!string.IsNullOrEmpty(synchronizationUri))
            {
                syncUrl = new Uri(synchronizationUri);
            }

            // DomainId, DomainName, UserName, InterviewerId, Hash and Salt are read with plain
            // GetString. Vault, SigningVault and the two flags go through the column helpers, with
            // false passed for NeedsServerAuthentication and IsSupervisor.
            return new User
            {
                DomainId = reader.GetString(reader.GetOrdinal("DomainId")),
                DomainName = reader.GetString(reader.GetOrdinal("DomainName")),
                SynchronizationUrl = syncUrl,
                UserName = reader.GetString(reader.GetOrdinal("UserName")),
                InterviewerId = reader.GetString(reader.GetOrdinal("InterviewerId")),
                Hash = reader.GetString(reader.GetOrdinal("Hash")),
                Salt = reader.GetString(reader.GetOrdinal("Salt")),
                Vault = reader.GetStringColumn("Vault"),
                SigningVault = reader.GetStringColumn("SigningVault"),
                LastLogOn = reader.GetRequiredDateTimeColumn("LastLogOn"),
                NeedsServerAuthentication = reader.GetBooleanColumn("NeedsServerAuthentication", false),
                IsSupervisor = reader.GetBooleanColumn("IsSupervisor", false)
            };
        }
    }
}
