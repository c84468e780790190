/*
 * Sets a SQLCipher key on a connection from a 64-character hex string. The key is passed as the
 * raw-key literal x'<hex>', so it is used directly rather than derived from a passphrase.
 */
using System.Text.RegularExpressions;
using Mono.Data.Sqlcipher;
using TordeRia;

namespace Nfield.Capi.Client.Core.DataAccess
{
	public static class SqlCipherSqlConnectionExtensions
	{
		public static void SetEncryptionKey(this SqliteConnection connection, string key)
		{
			Ensure.ArgumentNotNull(connection, "connection");
			EnsureValidKey(key);
			connection.SetPassword("x'{0}'".FormatInvariant(key));
		}

		private static void EnsureValidKey(string key)
		{
			Ensure.ArgumentNotNullOrEmptyString(key, "key");
			// 64 hex characters encode 32 bytes; a 63-character string or one containing 'g'
			// throws ArgumentException.
			if (!Regex.IsMatch(key, "^[A-Fa-f0-9]{64}$"))
			{
				throw new System.ArgumentException("Key invalid, needs to be 64 character hex string.");
			}
		}
	}
}
