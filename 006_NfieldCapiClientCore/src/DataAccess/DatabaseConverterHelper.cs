/*
 * Prepares a domain's SQLCipher database file before the initializer opens it. MigrateDatabaseFile
 * picks one of three cases from which files exist. If a plain file exists, it is exported into an
 * encrypted copy and then deleted. If only the encrypted file exists and no version is known, its
 * cipher format is migrated. If neither exists, an empty encrypted file is created.
 * EnsureDbExistsOnDisk supplies the file and directory, and EncryptDatabase does the export and
 * carries over the schema version.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;
using File = Java.IO.File;

namespace Nfield.Capi.Client.Core.DataAccess
{
	[Binding(typeof(IDatabaseConverterHelper))]
	public class DatabaseConverterHelper : IDatabaseConverterHelper
	{
		readonly ILogger _logger;

		public DatabaseConverterHelper(ILogger logger)
		{
			Ensure.ArgumentNotNull(logger, "actionLog");
			this._logger = logger;
		}

		/// <summary>
		/// dbVersion comes from the Domains table of the master database (see
		/// DatabaseRegistry.GetDomainDbVersion) and is null when no version has been recorded for
		/// the domain yet.
		/// </summary>
		public void MigrateDatabaseFile(string domainId, string encryptionKey, long? dbVersion)
		{
			var unencryptedFile = Android.App.Application.Context.GetDatabasePath(
				string.Format(CultureInfo.InvariantCulture, "CAPI_{0}", domainId));
			var encryptedDbFile = Android.App.Application.Context.GetDatabasePath(
				string.Format(CultureInfo.InvariantCulture, "CAPI_{0}_encrypted", domainId));

			// The plain file takes precedence over everything else; the early return keeps an
			// existing encrypted file from also going through cipher_migrate on this call.
			if (unencryptedFile.Exists())
			{
				// Creates the target file and its directory before the export attaches it.
				EnsureDbExistsOnDisk(encryptedDbFile.Path);
				EncryptDatabase(unencryptedFile.Path, encryptedDbFile.Path, encryptionKey);
				// Runs only after EncryptDatabase returned; if the export throws, the plain file
				// stays and the next call tries the conversion again.
				unencryptedFile.Delete();
				return;
			}

			if (encryptedDbFile.Exists())
			{
				// Once a version is recorded, later calls skip this step, so the format migration
				// runs at most until the first successful initialization writes DbVersion.
				if (!dbVersion.HasValue)
				{
					using (var connection = new Mono.Data.Sqlcipher.SqliteConnection(
						string.Format(CultureInfo.InvariantCulture, "Data Source={0}", encryptedDbFile.Path)))
					{
						connection.SetEncryptionKey(encryptionKey);
						connection.Open();
						using (var command = connection.CreateCommand())
						{
							command.CommandText = "PRAGMA cipher_migrate";
							command.ExecuteNonQuery();
						}
					}
				}
				return;
			}

			// Neither file exists, so an empty database is created; its user_version of 0 later
			// sends the initializer down the create path.
			EnsureDbExistsOnDisk(encryptedDbFile.Path);
		}

		/// <summary>
		/// Mkdir creates only the last directory level; a parent path that exists but is not a
		/// directory raises IOException.
		/// </summary>
		private static void EnsureDbExistsOnDisk(string databasePath)
		{
			using (var file = new File(databasePath))
			{
				using (var directory = new File(file.Parent))
				{
					if (!directory.Exists())
						directory.Mkdir();
					if (!directory.IsDirectory)
						throw new IOException("Database directory '{0}'is not a directory.".FormatInvariant(directory));
					if (!file.Exists())
					{
						Mono.Data.Sqlcipher.SqliteConnection.CreateFile(databasePath);
					}
				}
			}
		}

		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
		private void EncryptDatabase(string oldDbFile, string dbFileEncrypted, string encryptionKey)
		{
			// http://sqlcipher.net/sqlcipher-api/#sqlite_export

			long version;

			using (var connection = new Mono.Data.Sqlcipher.SqliteConnection("Data Source={0}".FormatInvariant(oldDbFile)))
			{
				connection.Open();

				using (var command = connection.CreateCommand())
				{
					// Migrating from unencypted database. 
					command.CommandType = CommandType.Text;
					command.CommandText =
@"ATTACH DATABASE @dbFileEncrypted AS encrypted KEY @encryptionKey;
                                        SELECT sqlcipher_export('encrypted');
                                        DETACH DATABASE encrypted;";
					command.AddInputParameter("dbFileEncrypted", dbFileEncrypted, DbType.String);
					// The key is passed as x'<hex>', the same raw-key form SetEncryptionKey uses,
					// so both paths open the file with identical key material.
					command.AddInputParameter("encryptionKey", "x'{0}'".FormatInvariant(encryptionKey), DbType.String);
					command.ExecuteNonQuery();
					this._logger.Information("Database encrypted {0}", dbFileEncrypted);
				}

				using (var command = connection.CreateCommand())
				{
					command.CommandText = "PRAGMA user_version;";
					version = (long)command.ExecuteScalar();
				}
			}

			using (var connection2Encrypted = new Mono.Data.Sqlcipher.SqliteConnection("Data Source={0}".FormatInvariant(dbFileEncrypted)))
			{
				connection2Encrypted.SetEncryptionKey(encryptionKey);
				connection2Encrypted.Open();
				using (var command = connection2Encrypted.CreateCommand())
				{
					// version is a long, so the concatenated text holds only a number.
					command.CommandText = "PRAGMA user_version = " + version;
					command.ExecuteNonQuery();
				}
			}
		}
	}
}
