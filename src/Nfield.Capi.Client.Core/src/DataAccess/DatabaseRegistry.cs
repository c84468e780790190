/*
 * Caches one database object per database name for the lifetime of the process. The master
 * database is initialized on first access. A domain database must first go through
 * InitializeDomainDatabase, which converts the file on disk, runs the initializer and registers
 * the result. After an upgrade it also runs the post-domain migration and records the new version
 * in the master Domains table. CurrentDomainDatabase resolves the current user's domain to its
 * cached entry, and RemoveDomain drops both that entry and the master row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Security;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.DataAccess
{
    [Binding(typeof(IDatabaseRegistry), Behavior = BindingBehavior.Singleton)]
    public class DatabaseRegistry : MarshalByRefObject, IDatabaseRegistry
    {
        private const string MasterDatabaseName = "CAPIClientDatabase";
        /// <summary>
        /// This must match the name DatabaseConverterHelper builds, because the converter prepares
        /// the very file that this registry then opens.
        /// </summary>
        private const string DomainDatabaseNameFormat = "CAPI_{0}_encrypted";

        private readonly Serilog.ILogger _log;
        private readonly IEnvironmentInfo _environmentInfo;
        private readonly IPostDomainDatabaseMigrator _postDomainDatabaseMigrator;
        private readonly IDatabaseConverterHelper _databaseConverterHelper;
        private readonly ICurrentUser _currentUser;
        /// <summary>
        /// The presence of a name here is the only test IsDatabaseInitialized makes. Entries are
        /// added only after their initializer finished without throwing.
        /// </summary>
        private readonly Dictionary<string, IDatabase> _registry;

        public DatabaseRegistry(IPostDomainDatabaseMigrator postDomainDatabaseMigrator, Serilog.ILogger log,
            IEnvironmentInfo environmentInfo, IDatabaseConverterHelper databaseConverterHelper, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(postDomainDatabaseMigrator, "postDomainDatabaseMigrator");
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(databaseConverterHelper, "databaseConverterHelper");
            Ensure.ArgumentNotNull(environmentInfo, "environmentInfo");
            Ensure.ArgumentNotNull(currentUser, "currentUser");

            _log = log.ForContext(GetType());
            _postDomainDatabaseMigrator = postDomainDatabaseMigrator;
            _databaseConverterHelper = databaseConverterHelper;
            _environmentInfo = environmentInfo;
            _registry = new Dictionary<string, IDatabase>();
            _currentUser = currentUser;
        }

        public IDatabase MasterDatabase
        {
            [SecurityCritical]
            get
            {
                if (!IsDatabaseInitialized(MasterDatabaseName))
                {
                    _log.Information("Initializing master database: {0}", MasterDatabaseName);

                    // The initializer and its connection are disposed after setup, and the
                    // registered object is built from the path alone.
                    using (var initializer = new MasterDatabaseInitializer(_log, _environmentInfo, MasterDatabaseName))
                    {
                        initializer.InitializeDatabase();
                        var db = new UnencryptedDatabase(initializer.DatabasePath);
                        _registry.Add(MasterDatabaseName, db);
                    }
                }

                return _registry[MasterDatabaseName];
            }
        }

        public IDatabase CurrentDomainDatabase
        {
            [SecurityCritical]
            get
            {
                // The name is resolved from the user's DomainId on every access, so it follows a
                // change of domain.
                var databaseName = GetCurrentDomainDatabaseName(_currentUser);

                if (!IsDatabaseInitialized(databaseName))
                {
                    throw new InvalidOperationException("Current domain database '{0}' not initialized yet, call InitializeDomainDatabase first.".FormatInvariant(databaseName));
                }

                return _registry[databaseName];
            }
        }

        [SecurityCritical]
        public void InitializeDomainDatabase(string domainId, string encryptionKey)
        {
            string databaseName = GetDomainDatabaseName(domainId);

            // A repeat call for a registered domain returns before the file is touched again.
            if (IsDatabaseInitialized(databaseName))
            {
                return;
            }

            // The file conversion has to come first, because the initializer opens the encrypted
            // file with this key.
            _databaseConverterHelper.MigrateDatabaseFile(domainId, encryptionKey);

            _log.Information("Initializing domain database: {0}", databaseName);

            using (var initializer = new DomainDatabaseInitializer(_log, _environmentInfo, databaseName, encryptionKey))
            {
                DatabaseMigrationCompletedEventArgs migrationCompletedEventArgs = null;
                // The handler captures the event arguments, which stay null when the database was
                // just created or was already current.
                initializer.MigrationCompleted += (s, e) => migrationCompletedEventArgs = e;

                initializer.InitializeDatabase();

                var db = new EncryptedDatabase(initializer.DatabasePath, _currentUser);
                // Registration comes before the post-migration step, so if that step throws the
                // domain stays registered and a later call returns early.
                _registry.Add(databaseName, db);

                if (migrationCompletedEventArgs != null)
                {
                    _postDomainDatabaseMigrator.Migrate(migrationCompletedEventArgs.OldVersion, migrationCompletedEventArgs.NewVersion);
                    // For example, an upgrade from 3 to 5 runs the migrator with (3, 5) and then
                    // writes 5 into the domain's master row.
                    UpdateDbVersionInMasterDb(domainId, migrationCompletedEventArgs.NewVersion);
                }
            }
        }

        [SecurityCritical]
		public void RemoveDomain(string domainId)
		{
			DeleteDomainRegistrationInMemory(domainId);
			// MasterDatabase initializes the master file here if no earlier access has done so.
			DeleteDomainRegistrationInMasterDb(domainId);
		}

        private void DeleteDomainRegistrationInMemory(string domainId)
        {
            string databaseName = GetDomainDatabaseName(domainId);
            _registry.Remove(databaseName);
        }

        private void DeleteDomainRegistrationInMasterDb(string domainId)
        {
            using (var connection = MasterDatabase.CreateAndOpenConnection())
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = @"DELETE FROM Domains
                          WHERE DomainId = @domainId";
                cmd.AddInputParameter("domainId", domainId, DbType.String);
                cmd.ExecuteNonQuery();
            }
        }

        private void UpdateDbVersionInMasterDb(string domainId, long dbVersion)
        {
            using (var connection = MasterDatabase.CreateAndOpenConnection())
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = @"UPDATE Domains
                          SET DbVersion = @dbVersion
                          WHERE DomainId = @domainId";
                cmd.AddInputParameter("dbVersion", dbVersion, DbType.Int64);
                cmd.AddInputParameter("domainId", domainId, DbType.String);
                var rowCount = cmd.ExecuteNonQuery();

                // Zero affected rows, for example when the domain has no Domains row, is logged
                // rather than thrown.
                if (rowCount != 1)
                {
                    _log.Error("Error while updating domain database version: '{0}' records effected, expected '1'", rowCount);
                }
            }
        }

        private static string GetDomainDatabaseName(string domainId)
        {
            return DomainDatabaseNameFormat.FormatInvariant(domainId);
        }

        private static string GetCurrentDomainDatabaseName(ICurrentUser currentUser)
        {
            return GetDomainDatabaseName(currentUser.DomainId);
        }

        private bool IsDatabaseInitialized(string databaseName)
        {
            return _registry.ContainsKey(databaseName);
        }

        // Keeps relationship alive.
        public override object InitializeLifetimeService()
        {
            // A null lease gives the remoting object an unlimited lifetime, so it is never
            // released by lease expiry.
            return null;
        }
    }
}
