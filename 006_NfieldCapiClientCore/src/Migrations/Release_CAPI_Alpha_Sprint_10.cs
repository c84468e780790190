/*
 * Replaces InterviewResults with a version in which InterviewId takes the place of
 * InterviewNumber, then adds a TestInterviews count to Surveys.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class Release_CAPI_Alpha_Sprint_10
    {
        public static void Up(IDbConnection db)
        {
            // New interview results table
            db.ExecSQL(@"CREATE TABLE TemporyData (
        Id  INTEGER PRIMARY KEY AUTOINCREMENT,
        SurveyId TEXT NOT NULL,
        InterviewId TEXT NOT NULL,
        Reason INTEGER NOT NULL,
        ClosedAnswerData TEXT NOT NULL,
        OpenEndedAnswerData TEXT NOT NULL,
        ResumeData BLOB,
        QuotaLevels TEXT
)");
            // Copy old interview results to new table
            db.ExecSQL(@"INSERT INTO TemporyData (SurveyId,InterviewId,Reason,ClosedAnswerData,OpenEndedAnswerData,ResumeData,QuotaLevels)
 SELECT SurveyId,'unknown',Reason,ClosedAnswerData,OpenEndedAnswerData,ResumeData,QuotaLevels FROM InterviewResults");

            // replace the original table with the new one
            db.ExecSQL("DROP TABLE InterviewResults");
            // Every copied row carries the literal 'unknown' as InterviewId, because the old
            // InterviewNumber is not carried over, and rows get new Id values.
            db.ExecSQL("ALTER TABLE TemporyData RENAME TO InterviewResults");

            // SQLite accepts ADD COLUMN with NOT NULL only when a non-null default is given;
            // DEFAULT 0 also fills existing surveys.
            db.ExecSQL("ALTER TABLE Surveys ADD TestInterviews INTEGER DEFAULT 0 NOT NULL");
        }
    }
}
