/*
 * Prepares a domain's encrypted SQLite database file before it is opened. MigrateDatabaseFile
 * picks one of three paths from what is on disk. A plaintext CAPI_{id} file is exported into a new
 * CAPI_{id}_encrypted file and then deleted. An existing encrypted file whose user version is null
 * or below 219 is backed up, migrated in place and its surplus backups pruned. With neither file,
 * an empty encrypted file is created. Only the first matching case runs, so a leftover plaintext
 * file wins over an existing encrypted one.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using Microsoft.Data.Sqlite;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.DataAccess
{
    [Binding(typeof(IDatabaseConverterHelper))]
    public class DatabaseConverterHelper : IDatabaseConverterHelper
    {
        private readonly Serilog.ILogger _logger;
        private readonly IEnvironmentInfo _environmentInfo;

        public DatabaseConverterHelper(Serilog.ILogger logger, IEnvironmentInfo environmentInfo)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(environmentInfo, "environmentInfo");

            _logger = logger;
            _environmentInfo = environmentInfo;
        }

        [SecurityCritical]
        public void MigrateDatabaseFile(string domainId, string encryptionKey)
        {
            // The plaintext name lacks the _encrypted suffix, and the existence of that file alone
            // selects the export path.
            var oldFiles = new FileInfo(_environmentInfo.GetDatabasePath(string.Format(CultureInfo.InvariantCulture, "CAPI_{0}", domainId)));
            var databaseName = string.Format(CultureInfo.InvariantCulture, "CAPI_{0}_encrypted", domainId);
            var encryptedFile = new FileInfo(_environmentInfo.GetDatabasePath(databaseName));

            if (oldFiles.Exists)
            {
                // The target file is created first so that ATTACH in EncryptDatabase works on a
                // file that already exists on disk.
                EnsureDbExistsOnDisk(encryptedFile.FullName);
                EncryptDatabase(oldFiles.FullName, encryptedFile.FullName, encryptionKey);
                // This is reached only when the export did not throw, so the plaintext copy
                // survives a failed encryption.
                oldFiles.Delete();
            }
            else if (encryptedFile.Exists)
            {
                var connectionString = string.Format(CultureInfo.InvariantCulture, "Data Source={0}", encryptedFile.FullName);

                // Check if the database uses a SQLCipher database version less that 4
                var userVersion = GetUserVersion(connectionString, encryptionKey);
                // A null version is handled like an old one. For example, a version of 0 is
                // migrated, while 219 or higher is left untouched.
                if (userVersion == null || userVersion < 219L)
                {
                    // Backup old database
                    File.Copy(encryptedFile.FullName, encryptedFile.FullName + "-" + DateTime.Now.ToString("yyMMddhhmmss", CultureInfo.InvariantCulture) + ".bak");
                    // The backup is written before the migration, so a copy of the unmigrated file
                    // exists if MigrateSqlCipher throws.
                    MigrateSqlCipher(connectionString, encryptionKey);
                    _logger.Information("Database migrated to SqlCipher 4 " + encryptedFile.FullName);
                    // This runs only after a successful migration, which limits pruning to that
                    // one branch.
                    CleanBackupFiles(encryptedFile, databaseName);
                }
            }
            else
            {
                // Neither file exists, so a new, empty encrypted file is created for the
                // initializer to open.
                EnsureDbExistsOnDisk(encryptedFile.FullName);
            }
        }

        /// <summary>
        /// The key is applied on the open connection before the read, because the version is stored
        /// inside the encrypted file; whatever the connection reports, including null, is returned.
        /// </summary>
        private static long? GetUserVersion(string connectionString, string encryptionKey)
        {
            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                connection.SetEncryptionKey(encryptionKey);
                return connection.GetUserVersion();
            }
        }

        private static void MigrateSqlCipher(string connectionString, string encryptionKey)
        {
            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();

                connection.SetEncryptionKey(encryptionKey);
                connection.MigrateSqlCipher();
            }
        }

        private static void CleanBackupFiles(FileInfo encryptedDatabase, string domainDatabaseName)
        {
            // We can't leave the backup files on the device as the latest device backup will automatically be fetched and installed
            // on a new device! This will run once after SQLCipher migration and ensure we delete all but one backup file.
            var backupFiles = Directory.GetFiles(encryptedDatabase.Directory.FullName, domainDatabaseName + "-*.bak");
            // With zero or one matching backup, nothing is deleted.
            if (backupFiles.Length > 1)
            {
                // Names share the prefix and differ only in their yyMMddhhmmss stamp, so the name
                // that sorts first is kept and all later ones are deleted.
                foreach (var file in backupFiles.OrderBy(x => x).Skip(1))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// The parent directory is created when missing. A ReadWriteCreate connection is then
        /// opened and closed, leaving an empty file; an existing file is not touched.
        /// </summary>
        private static void EnsureDbExistsOnDisk(string databasePath)
        {
            var oldFiles = new FileInfo(databasePath);

            if (!oldFiles.Directory.Exists)
            {
                oldFiles.Directory.Create();
            }

            // The connection will create a new, empty, database if it does not already exist
            // we want the database file to exist on the disk before first first SQLCipher 4 operations
            if (!oldFiles.Exists)
            {
                var connectionStringBuilder = new SqliteConnectionStringBuilder();
                connectionStringBuilder.DataSource = databasePath;
                connectionStringBuilder.Mode = SqliteOpenMode.ReadWriteCreate;

                using (var connection = new SqliteConnection(connectionStringBuilder.ConnectionString))
                {
                    connection.Open();
                }
            }
        }

        /// <summary>
        /// Two connections are used. The unkeyed one on the plaintext file attaches the target with
        /// the key, exports into it, then reads the old user_version. The keyed one on the target
        /// writes that version, so DatabaseInitializerBase sees the old schema version rather than
        /// 0 and upgrades instead of recreating tables.
        /// </summary>
        private void EncryptDatabase(string oldDbFile, string dbFileEncrypted, string encryptionKey)
        {
            long userVersion;

            using (var connection = new SqliteConnection("Data Source={0}".FormatInvariant(oldDbFile)))
            {
                connection.Open();

                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    // Open cleartext database. Attach new encrypted database file. Export the cleartext database to the new encrypte file.
                    cmd.CommandText = string.Format(CultureInfo.InvariantCulture, @"ATTACH DATABASE @dbFileEncrypted AS encrypted KEY ""x'{0}'"";
                                        SELECT sqlcipher_export('encrypted');
                                        DETACH DATABASE encrypted;", encryptionKey);
                    // Use parameter for path as it contains backslashes
                    cmd.AddInputParameter("dbFileEncrypted", dbFileEncrypted, DbType.String);
                    cmd.AddInputParameter("encryptionKey", encryptionKey, DbType.String);
                    cmd.ExecuteNonQuery();
                    _logger.Information($"Database encrypted {dbFileEncrypted}");
                }

                // Get the SQLCipher user version of the old database
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "PRAGMA user_version;";
                    userVersion = (long)cmd.ExecuteScalar();
                }
            }

            using (var connection = new SqliteConnection("Data Source={0}".FormatInvariant(dbFileEncrypted)))
            {
                connection.Open();

                // The key has to be set before any statement runs against the encrypted file.
                connection.SetEncryptionKey(encryptionKey);

                // Set user version of new DB the same as old DB
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = FormattableString.Invariant($"PRAGMA user_version = {userVersion}");
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
