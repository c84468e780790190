/*
 * Adds a nullable SynchronizationUrl text column to the Users table, where existing users get
 * NULL.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class CAPI_Release2_Sprint_02
    {
        public static void Up(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE Users ADD SynchronizationUrl TEXT");
        }
    }
}
