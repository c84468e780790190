using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    /// <summary>
    /// Adds the Paradata and SurveySettings tables and a DroppedOutInterviews counter on Surveys.
    /// </summary>
    static class Release_CAPI_Alpha_Sprint_11
    {
        public static void Up(IDbConnection db)
        {
            // Each row is one typed value for an interview in a survey and domain. There is no
            // uniqueness constraint, so repeated Type entries are kept as separate rows.
            db.ExecSQL(@"CREATE TABLE Paradata (
                                                    Id  INTEGER PRIMARY KEY AUTOINCREMENT,
                                                    DomainId TEXT NOT NULL,
                                                    SurveyId TEXT NOT NULL,
                                                    InterviewId TEXT NOT NULL,
                                                    Type TEXT NOT NULL,
                                                    Value TEXT NOT NULL
                                                )");

            // Settings are name and value text pairs per domain and survey, and nothing prevents
            // duplicate Setting names for the same survey.
            db.ExecSQL(@"CREATE TABLE SurveySettings (
                                                            Id  INTEGER PRIMARY KEY AUTOINCREMENT,
                                                            DomainId TEXT NOT NULL,
                                                            SurveyId TEXT NOT NULL,
                                                            Setting TEXT NOT NULL,
                                                            Value TEXT NOT NULL
                                                         )");

            // DEFAULT 0 lets existing surveys satisfy NOT NULL.
            db.ExecSQL(@"ALTER TABLE Surveys ADD DroppedOutInterviews INTEGER DEFAULT 0 NOT NULL");
        }
    }
}
