/*
 * Adds IsLastSyncSuccessful to Surveys with default 1, so every existing survey reads 1.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2016_Q2_Sprint_07
    {
        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE Surveys ADD IsLastSyncSuccessful BOOLEAN DEFAULT 1");
        }
    }
}
