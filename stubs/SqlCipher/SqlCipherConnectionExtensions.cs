// Stands in for the SQLCipher connection calls the app makes on its SQLite connections (set the key,
// read user_version, cipher_migrate), over SQLite3 Multiple Ciphers running the SQLCipher scheme.
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Microsoft.Data.Sqlite
{
    public static class SqlCipherConnectionExtensions
    {
        private const int CurrentVersion = 4;
        private static readonly ConditionalWeakTable<DbConnection, string> Keys = new ConditionalWeakTable<DbConnection, string>();

        /// <summary>
        /// Accepts only a 64-character hex key (32 raw bytes), passed as x'...' so no key
        /// derivation runs. Call it right after Open, before the first query.
        /// </summary>
        public static void SetEncryptionKey(this DbConnection connection, string key)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (string.IsNullOrEmpty(key) || !Regex.IsMatch(key, "^[A-Fa-f0-9]{64}$"))
            {
                throw new ArgumentException("Key invalid, needs to be 64 character hex string.", nameof(key));
            }

            ApplyKey(connection, key, CurrentVersion);
            Keys.AddOrUpdate(connection, key);
        }

        /// <summary>
        /// Null when the file cannot be read with the current settings (an older SQLCipher
        /// format), which callers take as a file to migrate.
        /// </summary>
        public static long? GetUserVersion(this SqliteConnection connection)
        {
            if (!CanRead(connection))
            {
                return null;
            }

            var value = Scalar(connection, "PRAGMA user_version;");
            return value == null || value is DBNull ? (long?)null : Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Like PRAGMA cipher_migrate: a file that reads with the current settings is left alone;
        /// one written with older SQLCipher settings is exported into a current-format copy under
        /// the same key, which then replaces it.
        /// </summary>
        public static void MigrateSqlCipher(this SqliteConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (CanRead(connection))
            {
                return;
            }

            string key;
            if (!Keys.TryGetValue(connection, out key))
            {
                throw new InvalidOperationException("SetEncryptionKey must be called before MigrateSqlCipher.");
            }

            var path = connection.DataSource;
            var migrated = path + "-migrated";
            File.Delete(migrated);

            for (var version = CurrentVersion - 1; version >= 1; version--)
            {
                var builder = new SqliteConnectionStringBuilder(connection.ConnectionString) { Pooling = false };
                using (var old = new SqliteConnection(builder.ConnectionString))
                {
                    old.Open();
                    ApplyKey(old, key, version);
                    if (!CanRead(old))
                    {
                        continue;
                    }

                    var userVersion = Scalar(old, "PRAGMA user_version;");
                    Scalar(old, "PRAGMA legacy = " + CurrentVersion.ToString(CultureInfo.InvariantCulture) + ";");
                    using (var command = old.CreateCommand())
                    {
                        command.CommandText = "ATTACH DATABASE @file AS migrated KEY \"x'" + key + "'\"; SELECT sqlcipher_export('migrated');";
                        command.Parameters.AddWithValue("@file", migrated);
                        command.ExecuteNonQuery();
                    }

                    Scalar(old, "PRAGMA migrated.user_version = " + Convert.ToInt64(userVersion, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + ";");
                    Scalar(old, "DETACH DATABASE migrated;");
                }

                SqliteConnection.ClearAllPools();
                File.Move(migrated, path, true);
                return;
            }

            throw new SqliteException("The database cannot be read with the given key.", 26);
        }

        private static void ApplyKey(DbConnection connection, string key, int version)
        {
            SqlCipherNative.Install();
            // A SQLite build without SQLite3 Multiple Ciphers ignores the pragma and would leave
            // the file unencrypted.
            if (!"sqlcipher".Equals(Scalar(connection, "PRAGMA cipher = 'sqlcipher';") as string, StringComparison.Ordinal))
            {
                throw new InvalidOperationException("The SQLite library in use has no SQLCipher-compatible encryption.");
            }

            Scalar(connection, "PRAGMA legacy = " + version.ToString(CultureInfo.InvariantCulture) + ";");
            Scalar(connection, "PRAGMA key = \"x'" + key + "'\";");
        }

        private static bool CanRead(DbConnection connection)
        {
            try
            {
                Scalar(connection, "SELECT count(*) FROM sqlite_master;");
                return true;
            }
            catch (SqliteException exception) when (exception.SqliteErrorCode == 26)
            {
                return false;
            }
        }

        private static object Scalar(DbConnection connection, string sql)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }
    }
}
