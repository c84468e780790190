/*
 * Extends InterviewResults with interviewer and partial-sync columns, rebuilds SyncHistory with a
 * SyncType column, and creates SurveyTranslations.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class CAPI_Release2_Sprint_04
    {
        public static void Up(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD InterviewerId TEXT");

            db.ExecSQL(@"ALTER TABLE InterviewResults ADD PartialSyncDone BOOLEAN");
            // Sets the new flag explicitly so existing rows read 0 rather than NULL.
            db.ExecSQL(@"UPDATE InterviewResults SET PartialSyncDone = 0");
            // Backfills InterviewerId from the 8 characters of each row's ClosedAnswerData that
            // start at position 21 (SUBSTR counts from 1).
            db.ExecSQL(@"UPDATE InterviewResults SET InterviewerId = SUBSTR(ClosedAnswerData, 21, 8)");

            db.ExecSQL(@"CREATE TABLE SyncHistory_Temp (
                    Id  INTEGER PRIMARY KEY AUTOINCREMENT,
                    Successful BOOLEAN NOT NULL,
                    LastSynchronization DATETIME NOT NULL,
                    InterviewerId TEXT NULL,
                    SurveyId TEXT NULL,
                    SyncType TEXT NOT NULL
                    )");

            // The copy runs before the drop. Id is not copied, so rows are renumbered, SurveyId
            // stays NULL, and every existing row is marked 'Full'.
            db.ExecSQL(@"INSERT INTO SyncHistory_Temp (Successful,LastSynchronization,InterviewerId,SyncType)
                            SELECT Successful,LastSynchronization,InterviewerId,'Full' FROM SyncHistory");

            db.ExecSQL(@"DROP TABLE SyncHistory");
            // Renaming puts the rebuilt table under the old name, so later code keeps using
            // SyncHistory.
            db.ExecSQL(@"ALTER TABLE SyncHistory_Temp RENAME TO SyncHistory");

            db.ExecSQL(@"CREATE TABLE SurveyTranslations (
                                            Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                            SurveyId TEXT NOT NULL,
                                            LanguageName TEXT NOT NULL,
                                            TranslationName TEXT NOT NULL,
                                            TranslationText TEXT NOT NULL
                                         )");
        }
    }
}
