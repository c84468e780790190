/*
 * Adds original sample and quota text columns to InterviewResults, each paired with a nullable
 * BLOB signature column. All four read NULL on existing rows.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2023_P1_Sprint_03
    {
        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD OriginalSample TEXT NULL");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD OriginalSampleSignature BLOB NULL");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD OriginalQuota TEXT NULL");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD OriginalQuotaSignature BLOB NULL");
        }
    }
}
