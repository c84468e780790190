/*
 * Makes Entity Framework Core's relational connection create a RetrievableSqliteConnection, so the
 * commands it issues retry when SQLite reports busy.
 */
using Microsoft.EntityFrameworkCore.Storage;
using System.Data.Common;

namespace Nfield.Capi.Client.Core.DataAccess
{
    public class RetrievableRelationalConnection : RelationalConnection
    {
        public RetrievableRelationalConnection(RelationalConnectionDependencies dependencies)
            : base(dependencies)
        {}

        protected override DbConnection CreateDbConnection()
        {
            return new RetrievableSqliteConnection(this.ConnectionString);
        }
    }
}
