/*
 * Adds a nullable AppVersion integer to SyncHistory, and existing rows keep NULL.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class CAPI_Release3_Sprint_04
    {
        public static void Up(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE SyncHistory ADD AppVersion INTEGER NULL");
        }
    }
}
