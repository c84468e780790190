/*
 * Rebuilds InterviewResults with an autoincrement Id and a nullable ResumeData blob. The five
 * existing columns are copied through a TemporyData table, which is then renamed back.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class Release_CAPI_Alpha_Sprint_06
    {
        public static void Up(IDbConnection db)
        {
            db
                .ExecSQL(@"CREATE TABLE TemporyData (
                        Id  INTEGER PRIMARY KEY AUTOINCREMENT,
                        SurveyId TEXT NOT NULL,
                        InterviewNumber INTEGER NOT NULL,
                        Reason INTEGER NOT NULL,
                        ClosedAnswerData TEXT NOT NULL,
                        OpenEndedAnswerData TEXT NOT NULL,
                        ResumeData BLOB
                        )");

            // ResumeData is left out of the copy, so migrated rows get NULL and each gets a fresh
            // Id.
            db.ExecSQL(@"INSERT INTO TemporyData
                       (SurveyId,InterviewNumber,Reason,ClosedAnswerData,OpenEndedAnswerData)
                       SELECT SurveyId,InterviewNumber,Reason,ClosedAnswerData,OpenEndedAnswerData FROM InterviewResults");

            // Dropping after the copy is what frees the name for the rename below.
            db.ExecSQL(@"DROP TABLE InterviewResults");

            db.ExecSQL(@"ALTER TABLE TemporyData RENAME TO InterviewResults");
        }
    }
}
