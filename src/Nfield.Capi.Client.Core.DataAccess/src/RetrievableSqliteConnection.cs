/*
 * Wraps each command it creates in a RetrievableSqliteCommand, so execution through those commands
 * retries on SQLite busy errors.
 */
using Microsoft.Data.Sqlite;

namespace Nfield.Capi.Client.Core.DataAccess
{
    public class RetrievableSqliteConnection : SqliteConnection
    {
        public RetrievableSqliteConnection(): base() { }

        public RetrievableSqliteConnection(string conecctionString) : base(conecctionString) { }
        
        public override SqliteCommand CreateCommand()
        {
            return new RetrievableSqliteCommand(base.CreateCommand());
        }
    }
}
