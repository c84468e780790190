/*
 * Rebuilds the Surveys table with the same columns so that every existing survey's Successful and
 * Unsuccessful counts restart at 0, while Id, DomainId and all other values are copied across
 * unchanged.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class CAPI_Release2_Sprint_06
    {
        public static void Up(IDbConnection db)
        {
            // Reset the successful and unsuccessful counts of surveys
            db.ExecSQL(@"CREATE TABLE Surveys_new(
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    DomainId TEXT NOT NULL,
                    SurveyId TEXT NOT NULL,
                    SurveyName TEXT NOT NULL,
                    Successful INTEGER NOT NULL,
                    Unsuccessful INTEGER NOT NULL,
                    WorkPackage TEXT,
                    WorkPackageDescription TEXT,
                    TestInterviews INTEGER NOT NULL,
                    DroppedOutInterviews INTEGER NOT NULL,
                    InterviewerId TEXT NULL
                    )");

            // Copying contents from Surveys to Surveys_new
            db.ExecSQL(@"INSERT INTO Surveys_new SELECT
                    Id,
                    DomainId,
                    SurveyId,
                    SurveyName,
                    0,
                    0,
                    WorkPackage,
                    WorkPackageDescription,
                    TestInterviews,
                    DroppedOutInterviews,
                    InterviewerId
                    FROM Surveys");

            // replace the original table with the new one
            db.ExecSQL("DROP TABLE Surveys");
            // The INSERT above names no target columns, so its SELECT must follow the Surveys_new
            // column order; once the rename is done, any query on Surveys sees the rebuilt table.
            db.ExecSQL("ALTER TABLE Surveys_new RENAME TO Surveys");
        }
    }
}
