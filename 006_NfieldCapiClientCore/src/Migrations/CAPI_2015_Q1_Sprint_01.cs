/*
 * Adds three columns to InterviewResults; existing rows get IsModified set to 1 through its
 * default, while ResumeDataSignature and SurveyETag start as NULL.
 */
using System.Data;
using Nfield.Capi.Client.DataAccess;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Migrations;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class CAPI_2015_Q1_Sprint_01
    {
        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD IsModified BOOLEAN default 1");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD ResumeDataSignature BLOB NULL");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD SurveyETag BIGINT NULL");
        }
    }
}
