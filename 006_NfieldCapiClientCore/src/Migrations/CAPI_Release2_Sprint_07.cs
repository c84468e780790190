/*
 * Adds an IsTest flag to InterviewResults, sets it to 0 for every existing row, then sets it to 1
 * where Reason equals 103.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class CAPI_Release2_Sprint_07
    {
        public static void Up(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE InterviewResults ADD IsTest BOOLEAN");
            db.ExecSQL("UPDATE InterviewResults SET IsTest = 0");
            db.ExecSQL("UPDATE InterviewResults SET IsTest = 1 WHERE Reason = 103");
        }
    }
}
