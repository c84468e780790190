/*
 * Creates the Users table with DomainId as its only primary key, so at most one user row exists
 * per domain.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class Release_CAPI_Alpha_Sprint_04
    {
        public static void Up(IDbConnection db)
        {
            // Hash and Salt are both required, and LastLogOn is the only nullable column.
            db.ExecSQL(@"CREATE TABLE Users (
                                                DomainId TEXT NOT NULL PRIMARY KEY,
                                                DomainName TEXT NOT NULL,
                                                UserName TEXT NOT NULL,
                                                InterviewerId TEXT NOT NULL,
                                                Hash TEXT NOT NULL,
                                                Salt TEXT NOT NULL,
                                                LastLogOn DATETIME
                                                );");
        }
    }
}
