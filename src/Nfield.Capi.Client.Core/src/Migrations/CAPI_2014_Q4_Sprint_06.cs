/*
 * Adds columns with ALTER TABLE. UpMaster adds a nullable SigningVault to Users. UpDomain adds to
 * InterviewResults a domain id, a last contact date, para data text and four BLOB signature
 * columns.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2014_Q4_Sprint_06
    {
        public static void UpMaster(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE Users ADD SigningVault TEXT NULL");
        }

        public static void UpDomain(IDbConnection db)
        {
            // Every added column is nullable with no default, so existing rows read NULL in each
            // one.
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD DomainId TEXT NULL");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD LastContactDate DATETIME NULL");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD ParaData TEXT NULL");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD InterviewMetadataSignature BLOB NULL");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD ClosedAnswerDataSignature BLOB NULL");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD OpenEndedAnswerDataSignature BLOB NULL");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD ParaDataSignature BLOB NULL");
        }
    }
}
