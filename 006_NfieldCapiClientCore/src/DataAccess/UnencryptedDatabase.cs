namespace Nfield.Capi.Client.Core.DataAccess
{
    using System.Data;

    using Mono.Data.Sqlcipher;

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
                // FailIfMissing makes opening fail when the file is absent, instead of creating an
                // empty database.
                return "Data Source={0};Pooling=True;FailIfMissing=True".FormatInvariant(this.Path);
            }
        }

        public IDbConnection CreateConnection()
        {
            return new SqliteConnection(this.ConnectionString);
        }
    }

}
