/*
 * Rebuilds InterviewResults again, replacing InterviewNumber with a text InterviewId, and adds a
 * TestInterviews counter to Surveys.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class Release_CAPI_Alpha_Sprint_10
    {
        public static void Up(IDbConnection db)
        {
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

            // Old rows have no interview id, so each gets the literal 'unknown'. Id is
            // regenerated, and all other columns are carried over.
            db.ExecSQL(@"INSERT INTO TemporyData (SurveyId,InterviewId,Reason,ClosedAnswerData,OpenEndedAnswerData,ResumeData,QuotaLevels)
 SELECT SurveyId,'unknown',Reason,ClosedAnswerData,OpenEndedAnswerData,ResumeData,QuotaLevels FROM InterviewResults");

            db.ExecSQL(@"DROP TABLE InterviewResults");

            db.ExecSQL(@"ALTER TABLE TemporyData RENAME TO InterviewResults");

            // The DEFAULT 0 gives existing surveys a value, which lets the NOT NULL column be
            // added.
            db.ExecSQL(@"ALTER TABLE Surveys ADD TestInterviews INTEGER DEFAULT 0 NOT NULL");
        }
    }
}
