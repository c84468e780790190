/*
 * UpMaster adds a nullable EnabledFeatures column to Domains, and UpDomain rebuilds four tables
 * one after another. Each rebuild follows the same steps: rename the table to a _tmp name, create
 * it again with the new definition, copy the rows and drop the temporary table. Only the columns
 * named in each SELECT survive. Any other column of the old table is lost when the temporary table
 * is dropped. The INSERT statements give no target column list, so the SELECT order must match the
 * order of the columns in the new CREATE TABLE. If a copy fails partway, the _tmp table remains
 * and the next rename of that table would clash with it.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2014_Q2_Sprint_04
    {
        internal static void UpMaster(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE Domains ADD EnabledFeatures TEXT NULL");
        }

        /// <summary>
        /// The four rebuilds are independent of each other. Each one reads only its own _tmp table.
        /// </summary>
        internal static void UpDomain(IDbConnection db)
        {
            MigrateSurveysTable(db);
            MigrateSurveySettingsTable(db);
            MigrateSurveyTranslationsTable(db);
            MigrateSyncHistoryTable(db);
        }

        private static void MigrateSurveysTable(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE Surveys RENAME TO Surveys_tmp");
            // SurveyId is the primary key here, so two old rows with the same SurveyId would make
            // the copy below fail. InterviewerId is declared NULL, so rows without an interviewer
            // are accepted.
            db.ExecSQL(@"CREATE TABLE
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
            // Column order matches the CREATE TABLE above position for position. This matters
            // because the INSERT has no column list.
            db.ExecSQL(@"INSERT INTO Surveys 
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
            db.ExecSQL("DROP TABLE Surveys_tmp");
        }

        private static void MigrateSurveySettingsTable(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE SurveySettings RENAME TO SurveySettings_tmp");
            // The key is SurveyId plus Setting, so each survey holds at most one row per setting
            // name. Duplicate pairs in the old table would make the copy fail.
            db.ExecSQL(@"CREATE TABLE
                                SurveySettings
                            (
                                SurveyId TEXT NOT NULL,
                                Setting TEXT NOT NULL,
                                Value TEXT NOT NULL,
                            PRIMARY KEY (
                                SurveyId,
                                Setting))");
            // The values are copied by position into SurveyId, Setting and Value.
            db.ExecSQL(@"INSERT INTO SurveySettings
                        SELECT
                            SurveyId,
                            Setting,
                            Value
                        FROM
                            SurveySettings_tmp");
            db.ExecSQL("DROP TABLE SurveySettings_tmp");
        }

        private static void MigrateSurveyTranslationsTable(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE SurveyTranslations RENAME TO SurveyTranslations_tmp");
            // The composite key allows only one text per survey, language and translation name.
            db.ExecSQL(@"CREATE TABLE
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
            // The positional copy relies on the four columns matching the new table's order.
            db.ExecSQL(@"INSERT INTO SurveyTranslations
                        SELECT
                            SurveyId,
                            LanguageName,
                            TranslationName,
                            TranslationText
                        FROM
                            SurveyTranslations_tmp");
            db.ExecSQL("DROP TABLE SurveyTranslations_tmp");
        }

        private static void MigrateSyncHistoryTable(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE SyncHistory RENAME TO SyncHistory_tmp");
            // This table has no primary key, so the copy below keeps every old row, including
            // repeated ones. InterviewerId, SurveyId and AppVersion are declared nullable.
            db.ExecSQL(@"CREATE TABLE
                                SyncHistory
                            (
                                Successful BOOLEAN NOT NULL,
                                LastSynchronization DATETIME NOT NULL,
                                InterviewerId TEXT NULL,
                                SurveyId TEXT NULL,
                                SyncType TEXT NOT NULL,
                                AppVersion INTEGER NULL)");
            // The six columns are listed in the new table's order, from Successful through
            // AppVersion.
            db.ExecSQL(@"INSERT INTO SyncHistory
                        SELECT
                            Successful,
                            LastSynchronization,
                            InterviewerId,
                            SurveyId,
                            SyncType,
                            AppVersion
                        FROM
                            SyncHistory_tmp");
            db.ExecSQL("DROP TABLE SyncHistory_tmp");
        }
    }
}
