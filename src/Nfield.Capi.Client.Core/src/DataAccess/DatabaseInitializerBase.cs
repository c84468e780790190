using System;
using System.Data;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia;

namespace Nfield.Capi.Client.Core.DataAccess
{
    public abstract class DatabaseInitializerBase : IDisposable
    {
        /// <summary>
        /// This is both the upgrade target and the value stamped into user_version after every
        /// initialization.
        /// </summary>
        private const long CurrentDbVersion = DatabaseVersions.Current;

        /// <summary>
        /// It is empty when the three-argument constructor is used, in which case no key is
        /// applied.
        /// </summary>
        private readonly string _key;
        private SqliteConnection _connection;
        private bool isDisposed;

        public string DatabasePath { get; }

        protected Serilog.ILogger Log { get; }
        protected IEnvironmentInfo EnvironmentInfo { get; private set; }

        protected DatabaseInitializerBase(Serilog.ILogger log, IEnvironmentInfo environmentInfo, string databaseName)
            : this(log, environmentInfo, databaseName, string.Empty)
        {
        }

        protected DatabaseInitializerBase(Serilog.ILogger log, IEnvironmentInfo environmentInfo, string databaseName, string key)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(environmentInfo, "environmentInfo");

            EnvironmentInfo = environmentInfo;
            // The log context is the runtime subclass type, not this base class.
            Log = log.ForContext(GetType());
            DatabasePath = EnvironmentInfo.GetDatabasePath(databaseName);
            _key = key;
        }

        public void InitializeDatabase()
        {
            EnsureDbExistsOnDisk();

            _connection = new SqliteConnection("Data Source=" + DatabasePath);
            _connection.Open();

            // A whitespace-only key is treated the same as no key.
            if (!string.IsNullOrWhiteSpace(_key))
            {
                _connection.SetEncryptionKey(_key);
            }

            var dbVersion = GetVersion();

            // A stored version above the current one matches neither branch, so it gets no create
            // or upgrade call and is then overwritten with the current version.
            if (dbVersion == 0L)
            {
                Log.Information(FormattableString.Invariant($"Creating new database tables for database {DatabasePath}"));
                RunTransaction(OnCreate, rethrow: true);
            }
            else if (CurrentDbVersion > dbVersion)
            {
                Log.Information(FormattableString.Invariant($"Upgrading database from version {dbVersion} to {CurrentDbVersion}"));
                // OnUpgrade gets no transaction here; steps run through RunTransaction are rolled
                // back one by one and, by default, swallowed.
                OnUpgrade(dbVersion, CurrentDbVersion);
                // This is raised only on the upgrade branch, never after creation. For example,
                // stored 3 and current 5 give OldVersion 3 and NewVersion 5.
                OnMigrationCompleted(new DatabaseMigrationCompletedEventArgs { OldVersion = dbVersion, NewVersion = CurrentDbVersion });
            }

            // A failed creation is rolled back and rethrown, so the version stays 0 and creation is
            // retried on the next initialization. The version is stamped even when an upgrade step
            // failed and was rolled back, so that step is not retried.
            SetVersion(CurrentDbVersion);
        }

        public event EventHandler<DatabaseMigrationCompletedEventArgs> MigrationCompleted;

        protected abstract void OnCreate(IDbConnection connection);

        protected abstract void OnUpgrade(long oldVersion, long newVersion);

        protected virtual void OnMigrationCompleted(DatabaseMigrationCompletedEventArgs e)
        {
            // The delegate is copied to a local before the null check, so a handler removed in
            // between is not invoked through a null reference.
            var handler = MigrationCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Runs the code in one transaction. A failure is logged and rolled back, and rethrown only
        /// when rethrow is set.
        /// </summary>
        protected void RunTransaction(Action<IDbConnection> migrationCode, bool rethrow = false)
        {
            Ensure.ArgumentNotNull(migrationCode, "migrationCode");

            using (var transaction = _connection.BeginTransaction())
            {
                try
                {
                    // The code receives the same connection the transaction was begun on.
                    migrationCode(transaction.Connection);
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    Log.Error(FormattableString.Invariant($"Failed to run database migration. {e.Message}"));
                    // Rollback happens before the optional rethrow, so a failed step leaves none
                    // of its changes committed.
                    transaction.Rollback();
                    if (rethrow)
                    {
                        throw;
                    }
                }
            }
        }

        private void EnsureDbExistsOnDisk()
        {
            var oldFiles = new FileInfo(DatabasePath);

            if (!oldFiles.Directory.Exists)
            {
                oldFiles.Directory.Create();
            }

            // The connection will create a new, empty, database if it does not already exist
            // we want the database file to exist on the disk before first first SQLCipher 4 operations
            if (!oldFiles.Exists)
            {
                var connectionStringBuilder = new SqliteConnectionStringBuilder();
                connectionStringBuilder.DataSource = DatabasePath;
                connectionStringBuilder.Mode = SqliteOpenMode.ReadWriteCreate;

                using (var connection = new SqliteConnection(connectionStringBuilder.ConnectionString))
                {
                    connection.Open();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here. The connection is null when InitializeDatabase never
            // ran, which the null-conditional call allows for.
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                _connection?.Dispose();
            }

            isDisposed = true;
        }

        private long GetVersion()
        {
            using (var cmd = _connection.CreateCommand())
            {
                cmd.CommandText = "PRAGMA user_version;";
                // The result is unboxed directly to long, and a freshly created file reports 0.
                return (long)cmd.ExecuteScalar();
            }
        }

        private void SetVersion(long version)
        {
            using (var cmd = _connection.CreateCommand())
            {
                cmd.CommandText = FormattableString.Invariant($"PRAGMA user_version = {version}");
                cmd.ExecuteNonQuery();
            }
        }

        protected static void CreateTable(IDbConnection connection, Func<string> createTableSql)
        {
            Ensure.ArgumentNotNull(connection, "connection");
            Ensure.ArgumentNotNull(createTableSql, "createTableSql");

            // The SQL text is produced lazily, once, after the null checks, and is then handed to
            // the string overload.
            CreateTable(connection, createTableSql());
        }

        protected static void CreateTable(IDbConnection connection, string createTableSql)
        {
            Ensure.ArgumentNotNull(connection, "connection");
            Ensure.ArgumentNotNull(createTableSql, "createTableSql");

            // The command runs on whatever connection is passed, so inside RunTransaction it uses
            // that transaction's connection.
            using (var command = connection.CreateCommand())
            {
                command.CommandText = createTableSql;
                command.ExecuteNonQuery();
            }
        }
    }
}
