/*
 * Singleton that lazily opens and caches database handles, keyed by database name. The unencrypted
 * master database is initialized on first access to MasterDatabase. Each encrypted domain database
 * must be set up through InitializeDomainDatabase, which reads the domain's recorded version from
 * the master Domains table and has the converter helper prepare the file. It then runs
 * DomainDatabaseInitializer, and after an upgrade it runs the post-migration and writes the new
 * version back. CurrentDomainDatabase resolves the current user's domain and fails if that domain
 * has not been initialized.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Core.DataAccess
{
	[Binding(typeof(IDatabaseRegistry), Behavior = BindingBehavior.Singleton)]
	public class DatabaseRegistry : MarshalByRefObject, IDatabaseRegistry
	{
		/// <summary>
		/// Same file name RawDatabaseReader opens directly.
		/// </summary>
		const string MasterDatabaseName = "CAPIClientDatabase";
		/// <summary>
		/// Same pattern as the encrypted file name built by DatabaseConverterHelper, so the
		/// registry opens the file the helper prepared.
		/// </summary>
		const string DomainDatabaseNameFormat = "CAPI_{0}_encrypted";

		readonly ILogger _log;
		readonly IPostDomainDatabaseMigrator _postDomainDatabaseMigrator;
		readonly IDatabaseConverterHelper _databaseConverterHelper;
		/// <summary>
		/// An entry is added only after its initializer has finished without throwing.
		/// </summary>
		readonly Dictionary<string, IDatabase> _registry;

		public DatabaseRegistry(IPostDomainDatabaseMigrator postDomainDatabaseMigrator, ILogger log, IDatabaseConverterHelper databaseConverterHelper)
		{
			Ensure.ArgumentNotNull(log, "log");
			Ensure.ArgumentNotNull(databaseConverterHelper, "databaseConverterHelper");
			this._log = log.ForContext(GetType());
			this._postDomainDatabaseMigrator = postDomainDatabaseMigrator;
			this._databaseConverterHelper = databaseConverterHelper;
			this._registry = new Dictionary<string, IDatabase>();
		}

		/// <summary>
		/// Lazy initialization.
		/// </summary>
		public IDatabase MasterDatabase
		{
			// If InitializeDatabase throws, nothing is cached and the next access retries;
			// disposing the initializer closes only its own connection.
			get
			{
				if (!IsDatabaseInitialized(MasterDatabaseName))
				{
					this._log.Information("Initializing master database: {0}", MasterDatabaseName);
					using (var initializer = new MasterDatabaseInitializer(this._log, MasterDatabaseName))
					{
						initializer.InitializeDatabase();
						var masterDb = new UnencryptedDatabase(initializer.DatabasePath);
						this._registry.Add(MasterDatabaseName, masterDb);
					}
				}

				return this._registry[MasterDatabaseName];
			}
		}

		/// <summary>
		/// Lazy initialization.
		/// </summary>
		public IDatabase CurrentDomainDatabase
		{
			get
			{
				// Resolved from CurrentUser on each access, so a change of user changes which
				// cached database is returned.
				var databaseName = CurrentDomainDatabaseName;
				if (!IsDatabaseInitialized(databaseName))
				{
					throw new InvalidOperationException("Current domain database '{0}' not initialized yet, call InitializeDomainDatabase first.".FormatInvariant(databaseName));
				}

				return this._registry[databaseName];
			}
		}

		/// <summary>
		/// Returns early for an already-cached domain, so the key is not used again for that
		/// domain.
		/// </summary>
		public void InitializeDomainDatabase(string domainId, string encryptionKey)
		{
			var dbName = GetDomainDatabaseName(domainId);
			if (IsDatabaseInitialized(dbName))
				return;

			// Read before MigrateDatabaseFile, which uses a null version to decide on
			// cipher_migrate; this also initializes the master database on the first call.
			var dbVersion = GetDomainDbVersion(domainId);
			this._databaseConverterHelper.MigrateDatabaseFile(domainId, encryptionKey, dbVersion);

			this._log.Information("Initializing domain database: {0}", dbName);
			using (var initializer = new DomainDatabaseInitializer(this._log, dbName, encryptionKey))
			{
				DatabaseMigrationCompletedEventArgs eventArgs = null;
				// The event fires only on the upgrade path, so eventArgs stays null for a new or
				// already current database.
				initializer.MigrationCompleted += (s, e) => { eventArgs = e; };
				initializer.InitializeDatabase();

				var eDomainDb = new EncryptedDatabase(initializer.DatabasePath);
				// Cached before the post-migration; if Migrate throws, the domain stays registered
				// and later calls return early without rerunning it.
				this._registry.Add(dbName, eDomainDb);

				if (eventArgs != null)
				{
					// Perform additional database migration specific for the Core library.
					this._postDomainDatabaseMigrator.Migrate(eventArgs.OldVersion, eventArgs.NewVersion);

					// Once DbVersion is stored, later MigrateDatabaseFile calls for this domain
					// skip cipher_migrate.
					UpdateDbVersionInMasterDb(domainId, eventArgs.NewVersion);
				}
			}
		}

		/// <summary>
		/// Removes the cache entry and the Domains row; the database file on disk is left in place.
		/// </summary>
		public void RemoveDomain(string domainId)
		{
			DeleteDomainRegistrationInMemory(domainId);
			DeleteDomainRegistrationInMasterDb(domainId);
		}

		private void DeleteDomainRegistrationInMemory(string domainId)
		{
			var databaseName = GetDomainDatabaseName(domainId);
			this._registry.Remove(databaseName);
		}

		private void DeleteDomainRegistrationInMasterDb(string domainId)
		{
			using (var masterConnection = MasterDatabase.CreateConnection())
			{
				masterConnection.Open();

				using (var command = masterConnection.CreateCommand())
				{
					command.CommandText =
						@"DELETE FROM Domains
                          WHERE DomainId = @domainId";
					command.AddInputParameter("domainId", domainId, DbType.String);
					command.ExecuteNonQuery();
				}
			}
		}

		private long? GetDomainDbVersion(string domainId)
		{
			using (var masterConnection = MasterDatabase.CreateConnection())
			{
				masterConnection.Open();

				using (var command = masterConnection.CreateCommand())
				{
					command.CommandText =
						@"SELECT DbVersion
                          FROM Domains
                          WHERE DomainId = @domainId";
					command.AddInputParameter("domainId", domainId, DbType.String);
					// Yields null both when no row matches and when DbVersion is NULL.
					return command.ExecuteScalar() as long?;
				}
			}
		}

		private void UpdateDbVersionInMasterDb(string domainId, long dbVersion)
		{
			using (var masterConnection = MasterDatabase.CreateConnection())
			{
				masterConnection.Open();

				using (var command = masterConnection.CreateCommand())
				{
					command.CommandText =
						@"UPDATE Domains
                          SET DbVersion = @dbVersion
                          WHERE DomainId = @domainId";
					command.AddInputParameter("dbVersion", dbVersion, DbType.Int64);
					command.AddInputParameter("domainId", domainId, DbType.String);
					var number = command.ExecuteNonQuery();

					// A domain without a Domains row gives 0 here; this is logged and no exception
					// is raised.
					if (number != 1)
					{
						this._log.Error("Error while updating domain database version: '{0}' records effected, expected '1'", number);
					}
				}
			}
		}

		static string GetDomainDatabaseName(string domainId)
		{
			return DomainDatabaseNameFormat.FormatInvariant(domainId);
		}

		static string CurrentDomainDatabaseName
		{
			get { return GetDomainDatabaseName(CurrentUser.Current.DomainId); }
		}

		bool IsDatabaseInitialized(string databaseName)
		{
			return this._registry.ContainsKey(databaseName);
		}

		[SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
