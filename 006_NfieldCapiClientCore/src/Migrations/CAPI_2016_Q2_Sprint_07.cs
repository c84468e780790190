/*
 * Adds IsLastSyncSuccessful to Surveys, so each existing survey starts with the value 1.
 */
using Nfield.Capi.Client.Core.DataAccess;
using System.Data;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class CAPI_2016_Q2_Sprint_07
    {
        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE Surveys ADD IsLastSyncSuccessful BOOLEAN DEFAULT 1");
        }
    }
}
