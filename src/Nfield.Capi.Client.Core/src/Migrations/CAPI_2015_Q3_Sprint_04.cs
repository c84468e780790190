/*
 * Adds a nullable SampleData text column to Addresses, and existing addresses read NULL.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2015_Q3_Sprint_04
    {
        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE Addresses ADD SampleData TEXT NULL");
        }
    }
}
