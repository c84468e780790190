/*
 * Adds InterviewerId and PartialSyncDone to InterviewResults and fills them for existing rows,
 * rebuilds SyncHistory with new SurveyId and SyncType columns, and creates the SurveyTranslations
 * table.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class CAPI_Release2_Sprint_04
    {
        public static void Up(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE InterviewResults ADD InterviewerId TEXT");
            db.ExecSQL("ALTER TABLE InterviewResults ADD PartialSyncDone BOOLEAN");
            // Existing rows get 0, so the new flag is not left NULL for data that predates it.
            db.ExecSQL("UPDATE InterviewResults SET PartialSyncDone = 0");
            // SUBSTR is 1-based, so this copies the 8 characters at positions 21 to 28 of
            // ClosedAnswerData; a shorter value yields fewer characters or an empty string.
            db.ExecSQL("UPDATE InterviewResults SET InterviewerId = SUBSTR(ClosedAnswerData, 21, 8)");

            // New history table
            db.ExecSQL(@"CREATE TABLE SyncHistory_Temp (
                    Id  INTEGER PRIMARY KEY AUTOINCREMENT,
                    Successful BOOLEAN NOT NULL,
                    LastSynchronization DATETIME NOT NULL,
                    InterviewerId TEXT NULL,
                    SurveyId TEXT NULL,
                    SyncType TEXT NOT NULL
                    )");

            // Copy old history to new table
            db.ExecSQL(@"INSERT INTO SyncHistory_Temp (Successful,LastSynchronization,InterviewerId,SyncType)
                            SELECT Successful,LastSynchronization,InterviewerId,'Full' FROM SyncHistory");

            // replace the original table with the new one
            db.ExecSQL("DROP TABLE SyncHistory");
            // Old history rows keep Successful, LastSynchronization and InterviewerId, get
            // SyncType 'Full' and a NULL SurveyId, and receive new Id values because Id is not
            // copied.
            db.ExecSQL("ALTER TABLE SyncHistory_Temp RENAME TO SyncHistory");

            // create survey translations
            db.ExecSQL(
                @"CREATE TABLE SurveyTranslations (
                                            Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                            SurveyId TEXT NOT NULL,
                                            LanguageName TEXT NOT NULL,
                                            TranslationName TEXT NOT NULL,
                                            TranslationText TEXT NOT NULL
                                         )");
        }
    }
}
