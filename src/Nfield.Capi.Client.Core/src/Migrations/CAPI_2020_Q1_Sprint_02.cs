/*
 * Creates SurveyAuditLogs with a key on InterviewId and SequentialOrder, so each sequence position
 * appears once per interview. ElapsedTime is stored as an integer here, and CAPI_2020_Q1_Sprint_05
 * later rebuilds it as DOUBLE.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2020_Q1_Sprint_02
    {
        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL(
                    @"
                            CREATE TABLE
                                SurveyAuditLogs
                            (
                                SurveyId TEXT NOT NULL,
                                InterviewId TEXT NOT NULL,
                                QuestionId TEXT NOT NULL,
                                SequentialOrder INTEGER NOT NULL,
                                ElapsedTime INTEGER NOT NULL,
                                NavigationAction TEXT NOT NULL,
                            PRIMARY KEY (
                                InterviewId,
                                SequentialOrder))");
        }
    }
}
