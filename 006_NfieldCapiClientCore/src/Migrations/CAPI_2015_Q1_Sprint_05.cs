/*
 * UpMaster first clears SigningVault for every user. It then adds a NeedsServerAuthentication flag
 * with a default of 0. UpDomain sets all five signature columns of InterviewResults to NULL.
 * Neither UPDATE statement has a WHERE clause, so every row is affected.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2015_Q1_Sprint_05
    {
        public static void UpMaster(IDbConnection db)
        {
            // Remove old vaults, that don't have the new info and require server authentication
            db.ExecSQL(@"UPDATE Users SET SigningVault = NULL");
            // The default of 0 fills the new column for the users already in the table.
            db.ExecSQL(@"ALTER TABLE Users ADD NeedsServerAuthentication BOOLEAN default 0");
        }

        public static void UpDomain(IDbConnection db)
        {
            DeleteSignaturesFromInterviewResults(db);
        }

        private static void DeleteSignaturesFromInterviewResults(IDbConnection db)
        {
            // Every row of InterviewResults is affected, and all five signature columns are
            // cleared together.
            db.ExecSQL(@"UPDATE InterviewResults SET
                            InterviewMetadataSignature   = NULL,
                            ClosedAnswerDataSignature    = NULL,
                            OpenEndedAnswerDataSignature = NULL,
                            ParaDataSignature            = NULL,
                            ResumeDataSignature          = NULL");
        }
    }
}
