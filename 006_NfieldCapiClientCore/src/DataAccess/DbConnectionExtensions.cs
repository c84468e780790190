/*
 * Adds ExecSQL to any IDbConnection, running a statement that returns no rows. It rejects a null
 * connection or empty SQL text, and the connection must already be open.
 */
using System.Data;
using System.Diagnostics.CodeAnalysis;
using TordeRia;

namespace Nfield.Capi.Client.Core.DataAccess
{
	public static class DbConnectionExtensions
	{
		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SQL")]
		public static void ExecSQL(this IDbConnection connection, string sql)
		{
			Ensure.ArgumentNotNull(connection, "connection");
			Ensure.ArgumentNotNullOrEmptyString(sql, "sql");

			using (var command = connection.CreateCommand())
			{
				command.CommandText = sql;
				command.ExecuteNonQuery();
			}
		}
	}
}
