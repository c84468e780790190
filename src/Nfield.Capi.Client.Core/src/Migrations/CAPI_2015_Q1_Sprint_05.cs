/*
 * Clears stored signatures. UpMaster empties SigningVault for every user and adds
 * NeedsServerAuthentication with default 0. UpDomain sets the five signature columns of every
 * InterviewResults row to NULL.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

#pragma warning disable SA1649 // File name must match first type name

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2015_Q1_Sprint_05
#pragma warning restore SA1649 // File name must match first type name
    {
        public static void UpMaster(IDbConnection db)
        {
            db.ExecSQL(@"UPDATE Users SET SigningVault = NULL");
            db.ExecSQL(@"ALTER TABLE Users ADD NeedsServerAuthentication BOOLEAN default 0");
        }

        public static void UpDomain(IDbConnection db)
        {
            DeleteSignaturesFromInterviewResults(db);
        }

        private static void DeleteSignaturesFromInterviewResults(IDbConnection db)
        {
            // There is no WHERE clause, so every row is touched, including rows that have no
            // signatures. Only these five columns change.
            db.ExecSQL(@"UPDATE InterviewResults SET
                            InterviewMetadataSignature   = NULL,
                            ClosedAnswerDataSignature    = NULL,
                            OpenEndedAnswerDataSignature = NULL,
                            ParaDataSignature            = NULL,
                            ResumeDataSignature          = NULL");
        }
    }
}
