using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2022_P2_Sprint_04
    {
        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE ResponseCodes ADD IsDefinite BOOLEAN");
            db.ExecSQL(@"ALTER TABLE ResponseCodes ADD IsSelectable BOOLEAN");
            // The new columns are NULL for every existing code.
            db.ExecSQL(@"ALTER TABLE ResponseCodes ADD AllowAppointment BOOLEAN");

            // 199 is the threshold for non user selectable response codes. We reset
            // the value to have backwards compatibility with old sampling points.
            db.ExecSQL(
                @"UPDATE ResponseCodes SET IsSelectable = 1 
            WHERE ResponseCode >= 200");
        }
    }
}
