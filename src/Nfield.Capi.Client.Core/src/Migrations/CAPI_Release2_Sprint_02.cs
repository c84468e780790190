/*
 * Adds a nullable SynchronizationUrl column to Users, and existing rows get NULL.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class CAPI_Release2_Sprint_02
    {
        public static void Up(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE Users ADD SynchronizationUrl TEXT");
        }
    }
}
