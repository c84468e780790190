/*
 * Opens connections to an existing SQLite file at a fixed path. The connection string carries only
 * the path, pooling and read-write mode, and is used both for plain ADO.NET connections and for
 * opening Entity Framework Core contexts.
 */
namespace Nfield.Capi.Client.Core.DataAccess
{
    using System.Data;

    using Microsoft.Data.Sqlite;
    using Microsoft.EntityFrameworkCore;

    using TordeRia;

    public class UnencryptedDatabase : IDatabase
    {
        public UnencryptedDatabase(string path)
        {
            this.Path = path;
        }

        public string Path { get; private set; }

        protected string ConnectionString
        {
            get
            {
                // Mode=ReadWrite makes opening fail when the file is absent, instead of creating an
                // empty database.
                return "Data Source={0};Pooling=True;Mode=ReadWrite".FormatInvariant(this.Path);
            }
        }

        /// <summary>
        /// Returns an unopened connection; opening and disposing it are left to the caller.
        /// </summary>
        public IDbConnection CreateConnection()
        {
            return new SqliteConnection(this.ConnectionString);
        }

        public IDbConnection CreateAndOpenConnection()
        {
            var connection = this.CreateConnection();
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Opens the context's own connection rather than one from CreateConnection, so the
        /// context's configuration decides which file is used; closing it stays with the caller.
        /// </summary>
        public void OpenConnection(DbContext dbContext)
        {
            Ensure.ArgumentNotNull(dbContext, "dbContext");
            dbContext.Database.GetDbConnection().Open();
        }
    }

}
