/*
 * Schema step with two entry points: UpMaster adds a nullable EnabledFeatures column to Domains,
 * and UpDomain rebuilds four domain tables in turn. Each rebuild renames the current table to a
 * _tmp name, creates a new table under the original name with the listed columns and keys, copies
 * the rows across with INSERT ... SELECT, and drops the _tmp copy. Only the listed columns are
 * carried over, so any other column in the old table is dropped along with it.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2014_Q2_Sprint_04
    {
        internal static void UpMaster(IDbConnection db)
        {
            // Existing Domains rows read NULL in the new column, because no default is given.
            db.ExecSQL(@"ALTER TABLE Domains ADD EnabledFeatures TEXT NULL");
        }

        internal static void UpDomain(IDbConnection db)
        {
            // Each rebuild uses its own _tmp name, so the four do not depend on one another. If
            // one of them throws, the rebuilds after it do not run.
            MigrateSurveysTable(db);
            MigrateSurveySettingsTable(db);
            MigrateSurveyTranslationsTable(db);
            MigrateSyncHistoryTable(db);
        }

        private static void MigrateSurveysTable(IDbConnection db)
        {
            // The rename comes first so the name Surveys is free for the new definition, while the
            // rows stay readable from Surveys_tmp.
            db.ExecSQL(@"ALTER TABLE Surveys RENAME TO Surveys_tmp");

            // SurveyId becomes the primary key. An old row with a duplicate or null SurveyId, or
            // with null in any NOT NULL column, makes the copy below fail.
            db.ExecSQL(
                @"CREATE TABLE
                                Surveys
                        (
                            SurveyId TEXT NOT NULL PRIMARY KEY,
                            SurveyName TEXT NOT NULL,
                            Successful INTEGER NOT NULL,
                            Unsuccessful INTEGER NOT NULL,
                            WorkPackage TEXT,
                            WorkPackageDescription TEXT,
                            TestInterviews INTEGER NOT NULL,
                            DroppedOutInterviews INTEGER NOT NULL,
                            InterviewerId TEXT NULL)");

            // The target has no column list, so values go in by position. The SELECT order must
            // match the CREATE order above.
            db.ExecSQL(
               @"INSERT INTO Surveys 
                        SELECT
                            SurveyId,
                            SurveyName,
                            Successful,
                            Unsuccessful,
                            WorkPackage,
                            WorkPackageDescription,
                            TestInterviews,
                            DroppedOutInterviews,
                            InterviewerId
                        FROM
                            Surveys_tmp");

            // The old table is dropped only after the copy, so the rows exist somewhere at every
            // step.
            db.ExecSQL(@"DROP TABLE Surveys_tmp");
        }

        private static void MigrateSurveySettingsTable(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE SurveySettings RENAME TO SurveySettings_tmp");

            // The composite key allows each (SurveyId, Setting) pair only once.
            db.ExecSQL(
                @"CREATE TABLE
                                SurveySettings
                            (
                                SurveyId TEXT NOT NULL,
                                Setting TEXT NOT NULL,
                                Value TEXT NOT NULL,
                            PRIMARY KEY (
                                SurveyId,
                                Setting))");

            db.ExecSQL(
                @"INSERT INTO SurveySettings
                        SELECT
                            SurveyId,
                            Setting,
                            Value
                        FROM
                            SurveySettings_tmp");

            db.ExecSQL(@"DROP TABLE SurveySettings_tmp");
        }

        private static void MigrateSurveyTranslationsTable(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE SurveyTranslations RENAME TO SurveyTranslations_tmp");

            // The three-column key allows one TranslationName per survey and language.
            db.ExecSQL(
                @"CREATE TABLE
                                SurveyTranslations
                            (
                                SurveyId TEXT NOT NULL,
                                LanguageName TEXT NOT NULL,
                                TranslationName TEXT NOT NULL,
                                TranslationText TEXT NOT NULL,
                            PRIMARY KEY (
                                SurveyId,
                                LanguageName,
                                TranslationName))");

            db.ExecSQL(
               @"INSERT INTO SurveyTranslations
                        SELECT
                            SurveyId,
                            LanguageName,
                            TranslationName,
                            TranslationText
                        FROM
                            SurveyTranslations_tmp");

            db.ExecSQL(@"DROP TABLE SurveyTranslations_tmp");
        }

        private static void MigrateSyncHistoryTable(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE SyncHistory RENAME TO SyncHistory_tmp");

            // No key is declared in this rebuild. The nullable InterviewerId, SurveyId and
            // AppVersion columns accept missing values from the old rows.
            db.ExecSQL(
                @"CREATE TABLE
                                SyncHistory
                            (
                                Successful BOOLEAN NOT NULL,
                                LastSynchronization DATETIME NOT NULL,
                                InterviewerId TEXT NULL,
                                SurveyId TEXT NULL,
                                SyncType TEXT NOT NULL,
                                AppVersion INTEGER NULL)");

            db.ExecSQL(
                @"INSERT INTO SyncHistory
                        SELECT
                            Successful,
                            LastSynchronization,
                            InterviewerId,
                            SurveyId,
                            SyncType,
                            AppVersion
                        FROM
                            SyncHistory_tmp");

            db.ExecSQL(@"DROP TABLE SyncHistory_tmp");
        }
    }
}
