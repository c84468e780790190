/*
 * Reads the master database file directly through Microsoft.Data.Sqlite, bypassing the registry
 * and the initializers. Each member opens its own unencrypted connection to CAPIClientDatabase and
 * closes it before returning. One member returns the first Users row and the other returns a
 * domain's DatabaseId.
 */
using System;

namespace Nfield.Capi.Client.Core.DataAccess
{
	public static class RawDatabaseReader
	{
		public static RawUser LastLoggedInUser
		{
			get
			{
				var dbFilePath = Android.App.Application.Context.GetDatabasePath("CAPIClientDatabase").Path;
				using (var connection = new Microsoft.Data.Sqlite.SqliteConnection(string.Format(System.Globalization.CultureInfo.InvariantCulture,"Data Source={0}", dbFilePath)))
				{
					connection.Open();
					using (var command = connection.CreateCommand())
					{
						// With no ORDER BY, the row returned when several users exist depends on
						// SQLite's scan order.
						command.CommandText = "SELECT DomainName, UserName FROM Users";
						var reader = command.ExecuteReader();
						if (reader.Read())
						{
							return new RawUser()
							{
								DomainName = reader.GetString(0),
								UserName = reader.GetString(1)
							};
						}
						else
						{
							// An empty Users table yields null instead of a RawUser.
							return null;
						}
					}
				}
			}
		}

		public static string GetDatabaseId(string domainId)
		{
			var dbFilePath = Android.App.Application.Context.GetDatabasePath("CAPIClientDatabase").Path;
			using (var connection = new Microsoft.Data.Sqlite.SqliteConnection(
				string.Format(System.Globalization.CultureInfo.InvariantCulture, "Data Source={0}", dbFilePath)))
			{
				connection.Open();
				using (var command = connection.CreateCommand())
				{
					command.CommandText = "SELECT DatabaseId FROM Domains WHERE DomainId = @domainId";
					Utilities.RepositoryUtils.AddInputParameter(command, "domainId", domainId, System.Data.DbType.String);
					// ExecuteScalar returns null when no Domains row matches, and the following
					// ToString call then throws.
					var result = command.ExecuteScalar();

					return result.ToString();
				}
			}
		}
	}
}
