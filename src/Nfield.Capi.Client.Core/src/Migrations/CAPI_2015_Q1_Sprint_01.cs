/*
 * Adds three InterviewResults columns. IsModified defaults to 1, so every existing row reads as
 * modified, while the other two start as NULL.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2015_Q1_Sprint_01
    {
        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD IsModified BOOLEAN default 1");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD ResumeDataSignature BLOB NULL");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD SurveyETag BIGINT NULL");
        }
    }
}
