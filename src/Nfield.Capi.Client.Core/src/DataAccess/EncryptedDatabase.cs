/*
 * Supplies database connections whose file path comes from the constructor and whose encryption
 * key comes from the current user. A connection string is built once and cached, and each
 * connection it produces is opened and then given the key.
 */
using System;
using System.Data.Common;
using System.Security.Permissions;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Nfield.Capi.Client.Core.ClientData;
using TordeRia;
using System.Data;
using System.Security;

namespace Nfield.Capi.Client.Core.DataAccess
{
	public class EncryptedDatabase : MarshalByRefObject, IDatabase
	{
		private readonly ICurrentUser _currentUser;
		private SqliteConnectionStringBuilder _builder;        
		private string path;

		public string Path
		{
		    [SecurityCritical]
            get { return path; }
			private set
			{
				path = value;
			}
		}

		protected string ConnectionString
		{
			get
			{
				// Built on first access only; Path has a private setter that only the constructor
				// uses, so the cached string never goes stale. ReadWriteCreate creates the file if
				// it is missing.
				if (_builder == null)
				{
					_builder = new SqliteConnectionStringBuilder()
					{
                        DataSource = Path.FormatInvariant(),
                        Mode =  SqliteOpenMode.ReadWriteCreate
					};
                }

				return _builder.ConnectionString;
			}
		}

        public EncryptedDatabase(
            string path,
            ICurrentUser currentUser)
        {
            Path = path;
            _currentUser = currentUser;
        }

        [SecurityCritical]
		public IDbConnection CreateAndOpenConnection()
		{
			// The caller owns the returned open connection and must dispose it.
			var connection = new SqliteConnection(ConnectionString);
			connection.Open();
			connection.SetEncryptionKey(_currentUser.EncryptionKey);

		    return connection;
		}

        [SecurityCritical]
		public void OpenConnection(DbContext dbContext)
		{
			Ensure.ArgumentNotNull(dbContext, "dbContext");

			// Uses the connection the context already holds, so ConnectionString is not applied
			// here, and the context keeps ownership of that connection.
			DbConnection connection = dbContext.Database.GetDbConnection();
            
            connection.Open();
            connection.SetEncryptionKey(_currentUser.EncryptionKey);				
		}

		///<inheritdoc/>
		public override object InitializeLifetimeService()
		{
			// Returning null gives this remoted object a lease that never expires.
			return null;
		}
	}
}
