/*
 * Adds a nullable QuestionVariable text column to SurveyAuditLogs, and existing audit rows read
 * NULL.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2020_Q2_Sprint_01
    {
        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE SurveyAuditLogs ADD QuestionVariable TEXT NULL");
        }
    }
}
