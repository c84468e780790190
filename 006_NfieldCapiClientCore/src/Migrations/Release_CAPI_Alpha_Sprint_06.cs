/*
 * Rebuilds InterviewResults as TemporyData with an autoincrement Id and a nullable ResumeData
 * column, copies the existing rows, then drops the old table and renames the new one into its
 * place.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class Release_CAPI_Alpha_Sprint_06
    {
        public static void Up(IDbConnection db)
        {
            db.ExecSQL(@"CREATE TABLE TemporyData (
                        Id  INTEGER PRIMARY KEY AUTOINCREMENT,
                        SurveyId TEXT NOT NULL,
                        InterviewNumber INTEGER NOT NULL,
                        Reason INTEGER NOT NULL,
                        ClosedAnswerData TEXT NOT NULL,
                        OpenEndedAnswerData TEXT NOT NULL,
                        ResumeData BLOB
                        )");

            // Neither ResumeData nor Id is copied, so the copied rows get NULL resume data and
            // newly numbered Ids.
            db.ExecSQL(@"INSERT INTO TemporyData
                       (SurveyId,InterviewNumber,Reason,ClosedAnswerData,OpenEndedAnswerData)
                       SELECT SurveyId,InterviewNumber,Reason,ClosedAnswerData,OpenEndedAnswerData FROM InterviewResults");

            // replace the original table with the new one
            db.ExecSQL("DROP TABLE InterviewResults");
            db.ExecSQL("ALTER TABLE TemporyData RENAME TO InterviewResults");
        }
    }
}
