/*
 * UpMaster adds a nullable SigningVault text column to Users. UpDomain adds seven nullable columns
 * to InterviewResults: DomainId, LastContactDate, ParaData and four BLOB signature columns.
 * Existing rows receive NULL in every new column.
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
            // Each ALTER statement adds a single column, so the seven columns are added one at a
            // time.
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD DomainId TEXT NULL");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD LastContactDate DATETIME NULL");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD ParaData TEXT NULL");
            // The signature columns are BLOB so that they can hold raw bytes rather than text.
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD InterviewMetadataSignature BLOB NULL");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD ClosedAnswerDataSignature BLOB NULL");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD OpenEndedAnswerDataSignature BLOB NULL");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD ParaDataSignature BLOB NULL");
        }
    }
}
