/*
 * Runs a single SQL statement with no result set on the given connection, after rejecting a null
 * connection and null or empty SQL.
 */
using System.Data;
using TordeRia;

namespace Nfield.Capi.Client.Core.DataAccess
{
    public static class DbConnectionExtensions
    {
        public static void ExecSQL(this IDbConnection connection, string sql)
        {
            Ensure.ArgumentNotNull(connection, "connection");
            Ensure.ArgumentNotNullOrEmptyString(sql, "sql");

            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
