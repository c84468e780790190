/*
 * Sets up and hands out the app's SQLite database. Constructing Database opens the file through an
 * Android SQLiteOpenHelper subclass, which creates every table for a fresh install or runs the
 * ordered migration chain for an older file, and then keeps the resulting file path. After that,
 * callers get Mono.Data.Sqlite connections built from that path, so the Android helper is used
 * only for creation and upgrade. The table scripts and the migration thresholds must stay in step,
 * because a new install gets only the scripts and never the migrations.
 */
using Android.App;
using System;
using System.Globalization;
using System.Data;
using System.IO;
using Android.Database.Sqlite;
using Nfield.Capi.Client.Core.Migrations;
using Mono.Data.Sqlite;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;

namespace Nfield.Capi.Client.Core.DataAccess
{
    [Binding(typeof(IDatabase), Behavior = BindingBehavior.Singleton)]
    public class Database : IDatabase
    {
        /// <summary>
        /// File name handed to SQLiteOpenHelper, which Android resolves inside the app's databases
        /// folder; renaming it would leave existing installs' data in the old file.
        /// </summary>
        private const string DatabaseName = "CAPIClientDatabase";

        /// <summary>
        /// Full path reported by the helper; every connection string is built from it, and it is
        /// set only in the constructor.
        /// </summary>
        private readonly string _databasePath;

        /// <summary>
        /// Asking for a writable database is what triggers OnCreate on a first run, or OnUpgrade
        /// when the stored version is below 120. The handle is used only to read its path and is
        /// closed at once, and the using block disposes the helper, so no Android handle stays open
        /// while Mono.Data.Sqlite works on the same file.
        /// </summary>
        public Database(IActionsLog actionsLog)
        {
            using (var databaseInitializer = new DatabaseInitializer(DatabaseName, actionsLog))
            {
                var database = databaseInitializer.WritableDatabase;
                _databasePath = database.Path;
                database.Close();
            }
        }

        /// <summary>
        /// Each read builds a new, unopened SqliteConnection that the caller must open and dispose.
        /// FailIfMissing=True makes opening fail rather than create an empty file if the database
        /// has gone since construction.
        /// </summary>
        public IDbConnection Connection
        {
            get
            {
                string connectionString = string.Format(CultureInfo.InvariantCulture, "Data Source={0};Pooling=True;FailIfMissing=True", _databasePath);
                return new SqliteConnection(connectionString);
            }
        }
    }

    /// <summary>
    /// Open helper whose version number drives schema work: the framework compares the version
    /// stored in the file with the one given to the base constructor and calls OnCreate or
    /// OnUpgrade accordingly.
    /// </summary>
    class DatabaseInitializer : SQLiteOpenHelper
    {
        private readonly IActionsLog _actionsLog;

        /// <summary>
        /// The null argument selects the default cursor factory. Adding a migration means raising
        /// 120 and adding a block whose threshold matches it; otherwise installs already at 120
        /// never reach the new step.
        /// </summary>
        public DatabaseInitializer(string databaseName, IActionsLog actionsLog) : base(Application.Context, databaseName, null, 120)
        {
            Ensure.ArgumentNotNull(actionsLog, "actionsLog");

            // Keeps a logger named after this class rather than the log passed in.
            _actionsLog = actionsLog.GetLogger(GetType().Name);
        }

        /// <summary>
        /// Runs only for a file with no schema yet, and builds all eight tables in their final form
        /// directly. No OnUpgrade migration runs for a new install, so any column a migration adds
        /// must also appear in the matching script below.
        /// </summary>
        public override void OnCreate(SQLiteDatabase db)
        {
            Ensure.ArgumentNotNull(db, "db");

            CreateTable(db, CreateSurveySettingsSqlScript);
            CreateTable(db, CreateParaDataSqlScript);
            CreateTable(db, CreateUsersSqlScript);
            CreateTable(db, CreateInterviewResultsSqlScript);
            CreateTable(db, CreateSurveysSqlScript);
            CreateTable(db, CreateSyncHistorySqlScript);
            CreateTable(db, CreateSurveyTranslationsSqlScript);
            CreateTable(db, CreateSamplingPointsSqlScript);
        }

        /// <summary>
        /// Each block fires when the stored version is below its threshold, and the blocks run top
        /// to bottom, so an install gets every step it has not yet seen, in order. For example,
        /// oldVersion 5 skips the first two blocks (5 is not below 2 or 3) and runs Sprint_09 plus
        /// all eleven steps after it; oldVersion 109 runs only Release3_Sprint_06 and the Bugfix
        /// step. newVersion is only logged, never compared.
        /// </summary>
        public override void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion)
        {
            Ensure.ArgumentNotNull(db, "db");

            _actionsLog.Info("Upgrading database from {0} to {1}", oldVersion, newVersion);

            if (oldVersion < 2)
            {
                _actionsLog.Info("Running 'Release_CAPI_Alpha_Sprint_04' migration");
                Release_CAPI_Alpha_Sprint_04.Up(db);
            }

            if (oldVersion < 3)
            {
                _actionsLog.Info("Running 'Release_CAPI_Alpha_Sprint_06' migration");
                Release_CAPI_Alpha_Sprint_06.Up(db);
            }

            if (oldVersion < 6)
            {
                _actionsLog.Info("Running 'Release_CAPI_Alpha_Sprint_09' migration");
                Release_CAPI_Alpha_Sprint_09.Up(db);
            }

            if (oldVersion < 7)
            {
                _actionsLog.Info("Running 'Release_CAPI_Alpha_Sprint_10' migration");
                Release_CAPI_Alpha_Sprint_10.Up(db);
            }

            if (oldVersion < 8)
            {
                _actionsLog.Info("Running 'Release_CAPI_Alpha_Sprint_11' migration");
                Release_CAPI_Alpha_Sprint_11.Up(db);
            }
            
            if (oldVersion < 9)
            {
                _actionsLog.Info("Running 'Release_CAPI_Alpha_Sprint_12' migration");
                Release_CAPI_Alpha_Sprint_12.Up(db);
            }

            if (oldVersion < 101)
            {
                _actionsLog.Info("Running 'CAPI_Release2_Sprint_02' migration");
                CAPI_Release2_Sprint_02.Up(db);
            }

            if (oldVersion < 104)
            {
                _actionsLog.Info("Running 'CAPI_Release2_Sprint_04' migration");
                CAPI_Release2_Sprint_04.Up(db);
            }

            if (oldVersion < 106)
            {
                _actionsLog.Info("Running 'CAPI_Release2_Sprint_06' migration");
                CAPI_Release2_Sprint_06.Up(db);
            }

            if (oldVersion < 107)
            {
                _actionsLog.Info("Running 'CAPI_Release2_Sprint_07' migration");
                CAPI_Release2_Sprint_07.Up(db);
            }

            if (oldVersion < 108)
            {
                _actionsLog.Info("Running 'CAPI_Release3_Sprint_04' migration");
                CAPI_Release3_Sprint_04.Up(db);
            }

            if (oldVersion < 109)
            {
                _actionsLog.Info("Running 'CAPI_Release3_Sprint_05' migration");
                CAPI_Release3_Sprint_05.Up(db);
            }

            if (oldVersion < 110)
            {
                _actionsLog.Info("Running 'CAPI_Release3_Sprint_06' migration");
                CAPI_Release3_Sprint_06.Up(db);
            }


            // The last threshold equals the version given to the base constructor, so a file
            // already at 120 never calls OnUpgrade.
            if (oldVersion < 120)
            {
                _actionsLog.Info("Running 'CAPI_2013_Q4_Sprint_07_Bugfix' migration");
                CAPI_2013_Q4_Sprint_07_Bugfix.Up(db);
            }
        }


        /// <summary>
        /// Placeholders are filled by position from the field-name constants, so each {n} must line
        /// up with the argument order. No uniqueness constraint covers domain, survey and setting,
        /// so the table does not reject a repeated setting.
        /// </summary>
        private static string CreateSurveySettingsSqlScript()
        {
            return string.Format(CultureInfo.InvariantCulture, @"
                    CREATE TABLE {0} (
                        {1} INTEGER PRIMARY KEY AUTOINCREMENT,
                        {2} TEXT NOT NULL,
                        {3} TEXT NOT NULL,
                        {4} TEXT NOT NULL,
                        {5} TEXT NOT NULL                    
                        )",
                                        SurveySettingsFieldNames.TableName,
                                        SurveySettingsFieldNames.Id,
                                        SurveySettingsFieldNames.DomainId,
                                        SurveySettingsFieldNames.SurveyId,
                                        SurveySettingsFieldNames.Setting,
                                        SurveySettingsFieldNames.Value);

        }

        /// <summary>
        /// Each para-data row is a typed text value tied to a domain, survey and interview; every
        /// column is required.
        /// </summary>
        private static string CreateParaDataSqlScript()
        {
            return string.Format(CultureInfo.InvariantCulture, @"
                    CREATE TABLE {0} (
                        {1} INTEGER PRIMARY KEY AUTOINCREMENT,
                        {2} TEXT NOT NULL,
                        {3} TEXT NOT NULL,
                        {4} TEXT NOT NULL,
                        {5} TEXT NOT NULL,
                        {6} TEXT NOT NULL
                        )",
                                        ParaDataFieldNames.TableName,
                                        ParaDataFieldNames.Id,
                                        ParaDataFieldNames.DomainId,
                                        ParaDataFieldNames.SurveyId,
                                        ParaDataFieldNames.InterviewId,
                                        ParaDataFieldNames.Type,
                                        ParaDataFieldNames.Value);

        }

        /// <summary>
        /// The domain id is the primary key, so the table holds at most one row per domain and
        /// rejects a second insert for the same domain. Last log-on is the only nullable column.
        /// </summary>
        private static string CreateUsersSqlScript()
        {
            return string.Format(CultureInfo.InvariantCulture, @"
                    CREATE TABLE {0} (
                        {1} TEXT NOT NULL PRIMARY KEY,
                        {2} TEXT NOT NULL,                    
                        {3} TEXT NOT NULL,
                        {4} TEXT NOT NULL,
                        {5} TEXT NOT NULL,
                        {6} TEXT NOT NULL,
                        {7} TEXT NOT NULL,
                        {8} DATETIME
                        )",
                    AuthenticationFieldNames.TableName,
                    AuthenticationFieldNames.DomainId,
                    AuthenticationFieldNames.DomainName,
                    AuthenticationFieldNames.SynchronizationUrl,
                    AuthenticationFieldNames.UserName,
                    AuthenticationFieldNames.InterviewerId,
                    AuthenticationFieldNames.Hash,
                    AuthenticationFieldNames.Salt,
                    AuthenticationFieldNames.LastLogOn
                );
        }

        /// <summary>
        /// Reason is the only integer column and resume data is a blob. The quota, interviewer,
        /// flag and sampling-point columns accept null, and the two BOOLEAN flags get SQLite's
        /// numeric affinity.
        /// </summary>
        private static string CreateInterviewResultsSqlScript()
        {
            return string.Format(CultureInfo.InvariantCulture, @"CREATE TABLE {0} (
                        {1} INTEGER PRIMARY KEY AUTOINCREMENT,
                        {2} TEXT NOT NULL,
                        {3} TEXT NOT NULL,
                        {4} INTEGER NOT NULL,
                        {5} TEXT NOT NULL,
                        {6} TEXT NOT NULL,
                        {7} BLOB,
                        {8} TEXT,
                        {9} TEXT,
                        {10} BOOLEAN,
                        {11} BOOLEAN,
                        {12} TEXT NULL
                    )",
                InterviewResultsFieldNames.TableName,
                InterviewResultsFieldNames.Id,
                InterviewResultsFieldNames.SurveyId,
                InterviewResultsFieldNames.InterviewId,
                InterviewResultsFieldNames.Reason,
                InterviewResultsFieldNames.ClosedAnswerData,
                InterviewResultsFieldNames.OpenEndedAnswerData,
                InterviewResultsFieldNames.ResumeData,
                InterviewResultsFieldNames.QuotaLevels,
                InterviewResultsFieldNames.InterviewerId,
                InterviewResultsFieldNames.PartialSyncDone,
                InterviewResultsFieldNames.IsTest,
                InterviewResultsFieldNames.SamplingPointId
                );
        }

        /// <summary>
        /// The four interview counts are required integers, while the work-package fields and
        /// interviewer id may be null.
        /// </summary>
        private static string CreateSurveysSqlScript()
        {
            return string.Format(CultureInfo.InvariantCulture, @"
                CREATE TABLE {0} (
                    {1} INTEGER PRIMARY KEY AUTOINCREMENT,
                    {2} TEXT NOT NULL,
                    {3} TEXT NOT NULL,
                    {4} TEXT NOT NULL,
                    {5} INTEGER NOT NULL,
                    {6} INTEGER NOT NULL,
                    {7} TEXT,
                    {8} TEXT,
                    {9} INTEGER NOT NULL,
                    {10} INTEGER NOT NULL,
                    {11} TEXT NULL
                    )",
                    SurveyFieldNames.TableName,
                    SurveyFieldNames.Id,
                    SurveyFieldNames.DomainId,
                    SurveyFieldNames.SurveyId,
                    SurveyFieldNames.SurveyName,
                    SurveyFieldNames.Successful,
                    SurveyFieldNames.Unsuccessful,
                    SurveyFieldNames.WorkPackage,
                    SurveyFieldNames.WorkPackageDescription,
                    SurveyFieldNames.TestInterviews,
                    SurveyFieldNames.DroppedOutInterviews,
                    SurveyFieldNames.InterviewerId
                    );
        }

        /// <summary>
        /// Only the success flag, timestamp and sync type are required, so a sync row can exist
        /// without an interviewer, survey or app version.
        /// </summary>
        private static string CreateSyncHistorySqlScript()
        {
            return string.Format(CultureInfo.InvariantCulture, @"
                    CREATE TABLE {0} (
                        {1} INTEGER PRIMARY KEY AUTOINCREMENT,
                        {2} BOOLEAN NOT NULL,
                        {3} DATETIME NOT NULL,
                        {4} TEXT NULL,
                        {5} TEXT NULL,
                        {6} TEXT NOT NULL,
                        {7} INTEGER NULL
                        )",
                                        SyncHistoryFieldNames.TableName,
                                        SyncHistoryFieldNames.Id,
                                        SyncHistoryFieldNames.Successful,
                                        SyncHistoryFieldNames.LastSynchronization,
                                        SyncHistoryFieldNames.InterviewerId,
                                        SyncHistoryFieldNames.SurveyId,
                                        SyncHistoryFieldNames.SyncType,
                                        SyncHistoryFieldNames.AppVersion);
        }

        /// <summary>
        /// Unlike the other tables this one has no autoincrement id. The key is the pair of
        /// sampling-point id and survey id, so one sampling-point id can appear once per survey.
        /// </summary>
        private static string CreateSamplingPointsSqlScript()
        {
            return string.Format(CultureInfo.InvariantCulture, @"CREATE TABLE {0} (
                                                     {1} TEXT NOT NULL,
                                                     {2} TEXT NOT NULL,
                                                     {3} TEXT NOT NULL,
                                                     {4} TEXT,
                                                     {5} TEXT NOT NULL,
                                                     {6} TEXT,
                                                     {7} TEXT NOT NULL,
                                                     {8} TEXT,
                                                     {9} INTEGER,
                                                     {10} INTEGER,
                                                     {11} INTEGER,
                                                     {12} INTEGER,
                                                     PRIMARY KEY ({1}, {2})
                                                     )",
                SamplingPointFieldNames.TableName,
                SamplingPointFieldNames.SamplingPointId,
                SamplingPointFieldNames.SurveyId,
                SamplingPointFieldNames.Name,
                SamplingPointFieldNames.Description,
                SamplingPointFieldNames.FieldworkOfficeId,
                SamplingPointFieldNames.FieldworkOfficeName,
                SamplingPointFieldNames.InterviewerId,
                SamplingPointFieldNames.Quota,
                SamplingPointFieldNames.SuccessfulCount,
                SamplingPointFieldNames.UnsuccessfulCount,
                SamplingPointFieldNames.TestInterviews,
                SamplingPointFieldNames.DroppedOutInterviews);
        }

        /// <summary>
        /// Translation text is stored per survey, language and translation name, and all of them
        /// are required.
        /// </summary>
        private static string CreateSurveyTranslationsSqlScript()
        {
            return string.Format(CultureInfo.InvariantCulture, @"
                    CREATE TABLE {0} (
                        {1} INTEGER PRIMARY KEY AUTOINCREMENT,
                        {2} TEXT NOT NULL,
                        {3} TEXT NOT NULL,
                        {4} TEXT NOT NULL,
                        {5} TEXT NOT NULL                    
                        )",
                                        InterviewSurveyTranslationsFieldNames.TableName,
                                        InterviewSurveyTranslationsFieldNames.Id,
                                        InterviewSurveyTranslationsFieldNames.SurveyId,
                                        InterviewSurveyTranslationsFieldNames.LanguageName,
                                        InterviewSurveyTranslationsFieldNames.TranslationName,
                                        InterviewSurveyTranslationsFieldNames.TranslationText);

        }

        /// <summary>
        /// Runs the script with ExecSQL, which executes a single statement, so each script must
        /// hold exactly one CREATE TABLE.
        /// </summary>
        private static void CreateTable(SQLiteDatabase db, Func<string> createTableSql)
        {
            db.ExecSQL(createTableSql.Invoke());
        }
    }
}
