/*
 * UpMaster adds IsSupervisor to Users, so every existing user starts with the default 0.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2015_Q4_Sprint_05
    {
        public static void UpMaster(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE Users ADD IsSupervisor BOOLEAN DEFAULT 0");
        }
    }
}
