/*
 * Builds and later upgrades the domain database schema. OnCreate makes one CreateTable call per
 * table, covering survey settings, paradata, interview results, survey summaries, sync history,
 * translations, sampling points, addresses, contacts, response codes and raw interview results.
 * OnUpgrade compares oldVersion against a rising list of thresholds and hands each matching
 * migration step to RunTransaction in ascending order, so a database several thresholds behind
 * receives every missing step in sequence. Log, CreateTable and RunTransaction are inherited from
 * DatabaseInitializerBase, and these two overrides are its hooks.
 */
namespace Nfield.Capi.Client.Core.DataAccess
{
    using System.Data;

    using Nfield.Capi.Client.Core.Migrations;

    using TordeRia;

    using ILogger = Serilog.ILogger;

    /// <summary>
    ///     Database initializer for a domain.
    /// </summary>
    internal class DomainDatabaseInitializer : DatabaseInitializerBase
    {
        /// <summary>
        /// The key argument goes to the base constructor unchanged, alongside the database name;
        /// this class never reads it itself.
        /// </summary>
        public DomainDatabaseInitializer(ILogger logger, string databaseName, string key)
            : base(logger, databaseName, key)
        {
        }

        /// <summary>
        /// Called when a database is created.
        /// </summary>
        /// <param name="db">The SQL database being created.</param>
        protected override void OnCreate(IDbConnection db)
        {
            // The connection is validated before any CreateTable call, so the check comes ahead of
            // any schema change.
            Ensure.ArgumentNotNull(db, "db");

            // The composite key allows one row per survey and setting name, and a second row for
            // the same pair violates it. Because Value may not be null, an absent setting can only
            // be expressed by having no row.
            CreateTable(
                db,
                @"
                            CREATE TABLE
                                SurveySettings
                            (
                                SurveyId TEXT NOT NULL,
                                Setting TEXT NOT NULL,
                                Value TEXT NOT NULL,
                            PRIMARY KEY (
                                SurveyId,
                                Setting))");

            // One row per survey, interview and paradata type; the Type column keeps different
            // kinds of paradata for the same interview in separate rows.
            CreateTable(
                db,
                @"
                            CREATE TABLE
                                Paradata
                            (
                                SurveyId TEXT NOT NULL,
                                InterviewId TEXT NOT NULL,
                                Type TEXT NOT NULL,
                                Value TEXT NOT NULL,
                            PRIMARY KEY (
                                SurveyId,
                                InterviewId,
                                Type))");

            // Keyed by InterviewId alone, so an interview has exactly one result row whatever its
            // survey. The closed, open-ended, resume, paradata and interview-metadata payloads
            // each have a matching Signature BLOB column. Most columns are nullable, and
            // IsIntermediate takes 0 when an insert omits it.
            CreateTable(
                db,
                @"
                            CREATE TABLE
                                InterviewResults
                            (                                
                                InterviewId TEXT PRIMARY KEY,
                                DomainId TEXT NULL,
                                SurveyId TEXT NOT NULL,
                                Reason INTEGER NULL,
                                ClosedAnswerData TEXT NULL,
                                OpenEndedAnswerData TEXT NULL,
                                ResumeData BLOB NULL,
                                QuotaLevels TEXT NULL,
                                InterviewerId TEXT NULL,
                                PartialSyncDone BOOLEAN NULL,
                                IsTest BOOLEAN NULL,
                                IsModified BOOLEAN NULL,
                                SamplingPointId TEXT NULL,
                                AddressId TEXT NULL,
                                IsIntermediate BOOLEAN DEFAULT 0,
                                LastContactDate DATETIME NULL,
                                SurveyETag BIGINT NULL,
                                ParaData TEXT NULL,
                                InterviewMetadataSignature BLOB NULL,
                                ClosedAnswerDataSignature BLOB NULL,
                                OpenEndedAnswerDataSignature BLOB NULL,
                                ParaDataSignature BLOB NULL,
                                ResumeDataSignature BLOB NULL)");

            // One summary row per survey. The counters are NOT NULL with no default, so every
            // insert must supply Successful, Unsuccessful, TestInterviews and
            // DroppedOutInterviews; IsLastSyncSuccessful becomes 1 when omitted.
            CreateTable(
                db,
                @"
                            CREATE TABLE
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
                                InterviewerId TEXT NULL,
                                IsLastSyncSuccessful BOOLEAN DEFAULT 1)");

            // There is no primary key or unique constraint, so each synchronization record adds a
            // row and identical rows can coexist; InterviewerId and SurveyId may be null.
            CreateTable(
                db,
                @"
                            CREATE TABLE
                                SyncHistory
                            (
                                Successful BOOLEAN NOT NULL,
                                LastSynchronization DATETIME NOT NULL,
                                InterviewerId TEXT NULL,
                                SurveyId TEXT NULL,
                                SyncType TEXT NOT NULL,
                                AppVersion INTEGER NULL)");

            // Each translation text is unique per survey, language and translation name, so one
            // survey can hold the same translation name in several languages.
            CreateTable(
                db,
                @"
                            CREATE TABLE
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

            // A sampling point id is unique only within a survey, hence the two-column key, which
            // is also the target of the Addresses foreign key below.
            CreateTable(
                db,
                @"
                            CREATE TABLE
                                SamplingPoints
                            (
                                SamplingPointId TEXT NOT NULL,
                                SurveyId TEXT NOT NULL,
                                Name TEXT NOT NULL,
                                Description TEXT,
                                FieldworkOfficeId TEXT NOT NULL,
                                FieldworkOfficeName TEXT,
                                InterviewerId TEXT NOT NULL,
                                Quota TEXT,
                                ImageFileName TEXT,
                                SuccessfulCount INTEGER,
                                UnsuccessfulCount INTEGER,
                                TestInterviews INTEGER,
                                DroppedOutInterviews INTEGER,
                                AssignedInterviewerCount INTEGER,
                            PRIMARY KEY (
                                SamplingPointId,
                                SurveyId))");

            // Addresses is created after SamplingPoints, and Contacts after Addresses, so each
            // foreign key names a table that already exists. An address is keyed by all three ids,
            // and where foreign keys are enforced, its sampling point and survey pair must match
            // an existing SamplingPoints row.
            CreateTable(
                db,
                @"
                            CREATE TABLE
                                Addresses
                            (
                                AddressId TEXT NOT NULL,
                                SamplingPointId TEXT NOT NULL,
                                SurveyId TEXT NOT NULL,
                                Details TEXT NULL,
                                AddedDate DATETIME,
                                LastContactDate DATETIME NULL,
                                AppointmentDate DATETIME NULL,
                                LocalAppointmentDate TEXT NULL,
                                AppointmentEndDate DATETIME NULL,
                                LocalAppointmentEndDate TEXT NULL,
                                SampleData TEXT NULL,
                            PRIMARY KEY (
                                AddressId, 
                                SamplingPointId, 
                                SurveyId),
                            FOREIGN KEY (
                                SamplingPointId,
                                SurveyId)
                            REFERENCES
                                SamplingPoints
                            (
                                SamplingPointId,
                                SurveyId))");

            // Each contact has its own ContactId key and points to one address through the full
            // three-column address key, so several contacts can share an address. Each contact
            // date column is paired with a Local TEXT column, and IsFinal becomes 0 when omitted.
            CreateTable(
                db,
                @"
                            CREATE TABLE
                                Contacts
                            (
                                ContactId TEXT NOT NULL PRIMARY KEY,
                                AddressId TEXT NOT NULL,
                                SamplingPointId TEXT NOT NULL,
                                SurveyId TEXT NOT NULL,
                                InterviewerId TEXT NOT NULL,
                                StartContactDate DATETIME NOT NULL,
                                LocalStartContactDate TEXT NULL,
                                StartContactLocation TEXT NULL,
                                EndContactDate DATETIME NULL,
                                LocalEndContactDate TEXT NULL,
                                StartInterviewDate DATETIME NULL,
                                LocalStartInterviewDate TEXT NULL,
                                EndInterviewDate DATETIME NULL,
                                LocalEndInterviewDate TEXT NULL,
                                ResponseCode INTEGER NULL,
                                IsFinal BOOLEAN DEFAULT 0,
                            FOREIGN KEY (
                                AddressId,
                                SamplingPointId,
                                SurveyId)
                            REFERENCES
                                Addresses
                            (
                                AddressId,
                                SamplingPointId,
                                SurveyId))");

            // A global list keyed by the code number alone, unlike SurveyResponseCodes below,
            // where the same code can appear once per survey with its own flags.
            CreateTable(
                db,
                @"
                            CREATE TABLE
                                ResponseCodes
                            (
                                ResponseCode INTEGER NOT NULL,
                                Description TEXT,
                            PRIMARY KEY (
                                ResponseCode))");

            // IsDefinite, IsSelectable and AllowAppointment are nullable BOOLEAN columns with no
            // default, so an insert that omits them leaves them null.
            CreateTable(
                db,
                @"
                            CREATE TABLE
                                SurveyResponseCodes
                            (
                                SurveyId TEXT NOT NULL,
                                ResponseCode INTEGER NOT NULL,
                                Description TEXT,
                                IsDefinite BOOLEAN,
                                IsSelectable BOOLEAN,
                                AllowAppointment BOOLEAN,
                            PRIMARY KEY (
                                SurveyId,
                                ResponseCode))");
            // Like SyncHistory, this table has no key, so it accepts any number of rows for the
            // same interviewer and log time.
            CreateTable(
                db,
                @"
                            CREATE TABLE
                                RawInterviewResults
                            (
                                InterviewerId TEXT NOT NULL,
                                LogTime DATETIME NOT NULL,
                                Data TEXT NOT NULL)");
        }

        /// <summary>
        /// Every condition tests oldVersion only; newVersion appears only in the log line. Example:
        /// oldVersion 209 skips the first four blocks and runs seven steps, for thresholds 210,
        /// 211, 212, 214, 215, 217 and 218, in that order; an oldVersion of 218 or higher runs
        /// none.
        /// </summary>
        protected override void OnUpgrade(long oldVersion, long newVersion)
        {
            Log.Information("Upgrading database from {0} to {1}", oldVersion, newVersion);

            // The blocks are independent ifs, not else-ifs, so a database that matches one block
            // also falls through every later block it matches. The steps therefore run in the
            // order they are written here.
            if (oldVersion < 204)
            {
                Log.Information("Running 'CAPI_2013_Q4_Sprint_11' migration");
                RunTransaction(CAPI_2013_Q4_Sprint_11.UpDomain);
            }

            if (oldVersion < 206)
            {
                Log.Information("Running 'CAPI_2014_Q1_Sprint_02' migration");
                RunTransaction(CAPI_2014_Q1_Sprint_02.UpDomain);
            }

            // No block tests 207, so oldVersion 206 and 207 both start with this step.
            if (oldVersion < 208)
            {
                Log.Information("Running 'CAPI_2014_Q2_Sprint_04' migration");
                RunTransaction(CAPI_2014_Q2_Sprint_04.UpDomain);
            }

            if (oldVersion < 209)
            {
                Log.Information("Running 'CAPI_2014_Q4_Sprint_06' migration");
                RunTransaction(CAPI_2014_Q4_Sprint_06.UpDomain);
            }

            if (oldVersion < 210)
            {
                Log.Information("Running 'CAPI_2015_Q1_Sprint_01' migration");
                RunTransaction(CAPI_2015_Q1_Sprint_01.UpDomain);
            }
            
            if (oldVersion < 211)
            {
                Log.Information("Running 'CAPI_2015_Q1_Sprint_03' migration");
                RunTransaction(CAPI_2015_Q1_Sprint_03.UpDomain);
            }
            
            if (oldVersion < 212)
            {
                Log.Information("Running 'CAPI_2015_Q1_Sprint_05' migration");
                RunTransaction(CAPI_2015_Q1_Sprint_05.UpDomain);
            }
           
            if (oldVersion < 214)
            {
                Log.Information("Running 'CAPI_2015_Q3_Sprint_02' migration");
                RunTransaction(CAPI_2015_Q3_Sprint_02.UpDomain);
            }
            
            if (oldVersion < 215)
            {
                Log.Information("Running 'CAPI_2015_Q3_Sprint_04' migration");
                RunTransaction(CAPI_2015_Q3_Sprint_04.UpDomain);
            }

            // No block tests 216, so oldVersion 215 and 216 both start here, and 214 reaches this
            // point after the threshold-215 step.
            if (oldVersion < 217)
            {
                Log.Information("Running 'CAPI_2016_Q2_Sprint_07' migration");
                RunTransaction(CAPI_2016_Q2_Sprint_07.UpDomain);
            }
            // oldVersion 217 runs only this final step.
            if (oldVersion < 218)
            {
                Log.Information("Running 'CAPI_2017_Q4_Sprint_04_HOTFIX_01' migration");
                RunTransaction(CAPI_2017_Q4_Sprint_04_HOTFIX_01.UpDomain);
            }
        }
    }
}
