/*
 * Adds a nullable AuditLog text column and an AuditLogSignature BLOB to InterviewResults, and
 * existing rows read NULL in both.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2020_Q1_Sprint_04
    {
        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD AuditLog TEXT NULL");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD AuditLogSignature BLOB NULL");
        }
    }
}
