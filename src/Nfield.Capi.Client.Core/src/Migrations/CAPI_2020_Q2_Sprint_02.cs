/*
 * Rewrites each SynchronizationUrl that ends in /Api/ so that it ends in a single slash. replace()
 * also rewrites any earlier /Api/ in a matching value.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2020_Q2_Sprint_02
    {
        public static void UpMaster(IDbConnection db)
        {
            db.ExecSQL(@"UPDATE Users SET SynchronizationUrl = replace(SynchronizationUrl, '/Api/', '/') WHERE SynchronizationUrl LIKE '%/Api/'");
        }
    }
}
