/*
 * Creates the Paradata and SurveySettings tables, each tagged with a DomainId, and adds a
 * DroppedOutInterviews count to Surveys.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class Release_CAPI_Alpha_Sprint_11
    {
        public static void Up(IDbConnection db)
        {
            // DomainId is the column the Sprint 10 split later filters on to move these rows into
            // each domain's own database.
            db.ExecSQL(@"CREATE TABLE Paradata (
                                                    Id  INTEGER PRIMARY KEY AUTOINCREMENT,
                                                    DomainId TEXT NOT NULL,
                                                    SurveyId TEXT NOT NULL,
                                                    InterviewId TEXT NOT NULL,
                                                    Type TEXT NOT NULL,
                                                    Value TEXT NOT NULL
                                                )");

            db.ExecSQL(@"CREATE TABLE SurveySettings (
                                                            Id  INTEGER PRIMARY KEY AUTOINCREMENT,
                                                            DomainId TEXT NOT NULL,
                                                            SurveyId TEXT NOT NULL,
                                                            Setting TEXT NOT NULL,
                                                            Value TEXT NOT NULL
                                                         )");

            // DEFAULT 0 lets SQLite add this NOT NULL column and gives existing surveys a count of
            // 0.
            db.ExecSQL("ALTER TABLE Surveys ADD DroppedOutInterviews INTEGER DEFAULT 0 NOT NULL");
        }
    }
}
