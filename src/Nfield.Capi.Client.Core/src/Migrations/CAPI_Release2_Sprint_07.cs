using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class CAPI_Release2_Sprint_07
    {
        public static void Up(IDbConnection db)
        {
            // New flag starts as 0 for all saved results.
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD IsTest BOOLEAN");
            db.ExecSQL(@"UPDATE InterviewResults SET IsTest = 0");

            //New values 101=Appointment, 102=Completed, 103=Interrupted, 104=None, 105=RefusalConverted, 106=Screenout, 107=Error, 108=Quota, 109=DroppedOut, 110=Test
            //BugFix: Old values 101=Appointment, 102=Completed, 103=Test, 104=Interrupted, 105=None, 106=Screenout, 107=Error, 108=Quota
            //So only already saved drafts with old Interrupted reason should be updated
            db.ExecSQL(@"UPDATE InterviewResults SET IsTest = 1 WHERE Reason = 103");
        }
    }
}
