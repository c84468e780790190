/*
 * Rebuilds SurveyAuditLogs to change ElapsedTime from INTEGER to DOUBLE and to add QuestionType
 * and ActionDateTime. It creates the new table under a temporary name, copies the rows, drops the
 * old table and renames the new one into place.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2020_Q1_Sprint_05
    {
        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL(
                    @"
                            CREATE TABLE
                                TemporarySurveyAuditLogs
                            (
                                SurveyId TEXT NOT NULL,
                                InterviewId TEXT NOT NULL,
                                QuestionId TEXT NOT NULL,
                                SequentialOrder INTEGER NOT NULL,
                                ElapsedTime DOUBLE NOT NULL,
                                NavigationAction TEXT NOT NULL,
                                QuestionType TEXT NULL,
                                ActionDateTime TEXT NULL,
                            PRIMARY KEY (
                                InterviewId,
                                SequentialOrder))");

            // The column list leaves out the two new columns, so the copied rows get NULL in
            // QuestionType and ActionDateTime.
            db.ExecSQL(
               @"INSERT INTO TemporarySurveyAuditLogs
                       (SurveyId,InterviewId,QuestionId,SequentialOrder,ElapsedTime,NavigationAction)
                       SELECT SurveyId,InterviewId,QuestionId,SequentialOrder,ElapsedTime,NavigationAction FROM SurveyAuditLogs");
            // The drop must come before the rename, because the name SurveyAuditLogs stays taken
            // until the old table is gone.
            db.ExecSQL(
                @"DROP TABLE SurveyAuditLogs");

            db.ExecSQL(
               @"ALTER TABLE TemporarySurveyAuditLogs RENAME TO SurveyAuditLogs");
        }
    }
}
