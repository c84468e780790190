using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Mono.Data.Sqlcipher;
using TordeRia;
using Serilog;
using File = Java.IO.File;

namespace Nfield.Capi.Client.Core.DataAccess
{
	public abstract class DatabaseInitializerBase : IDisposable
	{
		/// <summary>
		/// An empty or whitespace key means the connection is opened without encryption.
		/// </summary>
		readonly string _key;
		/// <summary>
		/// Null until InitializeDatabase runs; Dispose, GetVersion and RunTransaction all
		/// dereference it.
		/// </summary>
		SqliteConnection _connection;

		protected abstract void OnCreate(IDbConnection connection);

		/// <summary>
		/// Receives the stored version and 218; the base does not wrap it in a transaction, but a
		/// subclass can call RunTransaction itself.
		/// </summary>
		protected abstract void OnUpgrade(long oldVersion, long newVersion);

		public string DatabasePath { get; }

		/// <summary>
		/// Log context is automatically enriched with class name.
		/// </summary>
		protected ILogger Log { get; }

		/// <summary>
		/// Raised only after OnUpgrade returns normally; a freshly created database never raises
		/// it.
		/// </summary>
		public event EventHandler<DatabaseMigrationCompletedEventArgs> MigrationCompleted;

		protected virtual void OnMigrationCompleted(DatabaseMigrationCompletedEventArgs e)
		{
			// Copying the delegate first avoids a null call if the last handler unsubscribes
			// between the check and the invoke.
			EventHandler<DatabaseMigrationCompletedEventArgs> handler = MigrationCompleted;
			if (handler != null) handler(this, e);
		}

		/// <summary>
		/// Used for the unencrypted database, since an empty key skips SetEncryptionKey.
		/// </summary>
		protected DatabaseInitializerBase(ILogger log, string databaseName)
			: this(log, databaseName, string.Empty)
		{
		}

		private static string GetDatabasePath(string databaseName)
		{
			return Android.App.Application.Context.GetDatabasePath(databaseName).Path;
		}

		protected DatabaseInitializerBase(ILogger log, string databaseName, string key)
		{
			Ensure.ArgumentNotNull(log, "log");
			// GetType() returns the concrete subclass, so log entries name the actual initializer.
			this.Log = log.ForContext(GetType());
			DatabasePath = GetDatabasePath(databaseName);
			this._key = key;
		}

		[SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object)")]
		public void InitializeDatabase()
		{
			// Make sure file exists, otherwise sqlite will not be able to open connection.
			EnsureDbExistsOnDisk();

			this._connection = new SqliteConnection("Data Source={0}".FormatInvariant(DatabasePath));
			if (!string.IsNullOrWhiteSpace(this._key))
			{
				this._connection.SetEncryptionKey(this._key);
			}
			this._connection.Open();

			// Example: stored 150 gives OnUpgrade(150, 218), the event, then SetVersion(218);
			// stored 218 skips both branches and only rewrites 218; a stored value above 218 is
			// also overwritten with 218.
			var version = GetVersion();
			if (version == 0)
			{
				this.Log.Information("Creating new database tables for database {0}", DatabasePath);
				// Creation failures are rolled back and rethrown, so SetVersion(218) does not run.
				RunTransaction(OnCreate);
			}
			else if (version < 218)
			{
				this.Log.Information("Upgrading database from version {0} to {1}", version, 218);
				OnUpgrade(version, 218);
				OnMigrationCompleted(new DatabaseMigrationCompletedEventArgs { OldVersion = version, NewVersion = 218 });
			}
			// Not reached when OnCreate or OnUpgrade throws, so the old version stays and the next
			// start retries.
			SetVersion(218);
		}

		// Run initialization code within database transaction.
		protected void RunTransaction(Action<IDbConnection> migrationCode)
		{
			Ensure.ArgumentNotNull(migrationCode, "migrationCode");

			// migrationCode gets the transaction's connection, which is the same shared
			// _connection.
			var migrationTransaction = this._connection.BeginTransaction();
			try
			{
				migrationCode(migrationTransaction.Connection);
				migrationTransaction.Commit();
			}
			catch (Exception exception)
			{
				// Only the message is logged here; the full exception reaches the caller through
				// the rethrow.
				this.Log.Error("Failed to run database migration. {0}", exception.Message);
				// The exception is rethrown after rollback so callers can tell that the migration failed.
				migrationTransaction.Rollback();
				throw;
			}
		}

		void EnsureDbExistsOnDisk()
		{
			using (var file = new File(DatabasePath))
			{
				using (var directory = new File(file.Parent))
				{
					if (!directory.Exists())
						directory.Mkdir();
					if (!directory.IsDirectory)
						throw new IOException("Database directory '{0}'is not a directory.".FormatInvariant(directory));
					if (!file.Exists())
					{
						SqliteConnection.CreateFile(DatabasePath);
					}
				}
			}
		}

		[SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly")]
		[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
		public void Dispose()
		{
			// Dispose of unmanaged resources.
			this._connection.Dispose();
		}

		/// <summary>
		/// A newly created file returns 0, which selects the OnCreate branch.
		/// </summary>
		long GetVersion()
		{
			using (var command = this._connection.CreateCommand())
			{
				command.CommandText = "PRAGMA user_version;";
				return (long)command.ExecuteScalar();
			}
		}

		void SetVersion(long version)
		{
			using (var command = this._connection.CreateCommand())
			{
				command.CommandText = "PRAGMA user_version = " + version;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Builds the SQL text only when called, then delegates to the string overload.
		/// </summary>
		protected static void CreateTable(IDbConnection connection, Func<string> createTableSql)
		{
			Ensure.ArgumentNotNull(connection, "connection");
			Ensure.ArgumentNotNull(createTableSql, "createTableSql");
			CreateTable(connection, createTableSql());
		}

		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
		protected static void CreateTable(IDbConnection connection, string createTableSql)
		{
			Ensure.ArgumentNotNull(connection, "connection");
			Ensure.ArgumentNotNull(createTableSql, "createTableSql");

			using (var command = connection.CreateCommand())
			{
				command.CommandText = createTableSql;
				command.ExecuteNonQuery();
			}
		}
	}
}
