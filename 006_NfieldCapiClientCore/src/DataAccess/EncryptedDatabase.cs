/*
 * Handle to an encrypted SQLite file that creates new, unopened connections. Each connection is
 * keyed with the current user's encryption key, and callers open and dispose it.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Mono.Data.Sqlcipher;
using Nfield.Capi.Client.Core.ClientData;
using TordeRia;

namespace Nfield.Capi.Client.Core.DataAccess
{
	public class EncryptedDatabase : MarshalByRefObject, IDatabase
	{
		protected string ConnectionString
		{
			// FailIfMissing makes Open fail when the file is absent instead of creating an empty
			// database; Pooling lets connections to the same file be reused.
			get { return "Data Source={0};Pooling=True;FailIfMissing=True".FormatInvariant(Path); }
		}

		public string Path { get; private set; }

		public EncryptedDatabase(string path)
		{
			Path = path;
		}

		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Caller is responsible for disposing of the connection.")]
		public IDbConnection CreateConnection()
		{
			var connection = new SqliteConnection(ConnectionString);
			// The key is read at each call, so connections made after a user switch use the new
			// user's key; a key that is not 64 hex characters throws here.
			connection.SetEncryptionKey(CurrentUser.Current.EncryptionKey);
			return connection;
		}

		[SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
