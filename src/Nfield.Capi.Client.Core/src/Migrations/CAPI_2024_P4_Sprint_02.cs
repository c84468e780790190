/*
 * A schema step that adds a nullable TEXT Location column to SurveyAuditLogs. Existing rows get
 * NULL.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2024_P4_Sprint_02
    {
        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE SurveyAuditLogs ADD Location TEXT NULL");
        }
    }
}
