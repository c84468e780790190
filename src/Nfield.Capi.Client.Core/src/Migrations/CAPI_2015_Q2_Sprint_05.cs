/*
 * UpMaster adds a NeedsServerAuthentication column to Users, and existing rows read 0 from its
 * default.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2015_Q2_Sprint_05
    {
        public static void UpMaster(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE Users ADD NeedsServerAuthentication BOOLEAN default 0");
        }
    }
}
