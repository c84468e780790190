using Microsoft.Data.Sqlite;
using Nfield.Capi.Client.Core.DataAccess;
using Xunit;

namespace Core.Tests
{
    public class DatabaseTests
    {
        private static long UserVersion(SqliteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "PRAGMA user_version;";
                // SQLite reports user_version as a 64-bit integer, so the scalar unboxes only as
                // long; the assertions compare with 227L for the same reason.
                return (long)command.ExecuteScalar();
            }
        }

        [Fact]
        public void MasterAndDomainDatabasesAreCreatedAtTheCurrentVersionAndTheDomainOneIsEncrypted()
        {
            using (var host = new CoreHost())
            {
                var registry = host.Resolver.Resolve<IDatabaseRegistry>();
                var masterPath = registry.MasterDatabase.Path;
                // The domain database belongs to the signed-in user, so its path is read only
                // after SignIn.
                host.SignIn();
                var domainPath = registry.CurrentDomainDatabase.Path;

                using (var master = new SqliteConnection("Data Source=" + masterPath))
                {
                    master.Open();
                    Assert.Equal(227L, UserVersion(master));
                }

                // The registry's connection opens the encrypted file with its key.
                using (var domain = (SqliteConnection)registry.CurrentDomainDatabase.CreateAndOpenConnection())
                {
                    Assert.Equal(227L, UserVersion(domain));
                }

                // Without the key the file does not read as a database.
                using (var withoutKey = new SqliteConnection("Data Source=" + domainPath + ";Pooling=False"))
                {
                    // Opening succeeds even without the key; the failure shows only on the first
                    // read, so the assertion wraps the query and not Open.
                    withoutKey.Open();
                    Assert.Throws<SqliteException>(() => UserVersion(withoutKey));
                }
            }
        }
    }
}
