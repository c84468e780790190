/*
 * Rebuilds Surveys to add NOT NULL Successful and Unsuccessful counters, copies the existing rows
 * across, and then swaps the new table in by rename.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class CAPI_Release2_Sprint_06
    {
        public static void Up(IDbConnection db)
        {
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

            // No column list is given, so the SELECT order must match Surveys_new column by
            // column. Id is kept, and both counters start at 0 for existing surveys.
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

            // The old table is dropped only after the copy, so its rows already live in
            // Surveys_new.
            db.ExecSQL(@"DROP TABLE Surveys");

            db.ExecSQL(@"ALTER TABLE Surveys_new RENAME TO Surveys");
        }
    }
}
