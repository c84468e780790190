/*
 * Creates and upgrades the tables of a domain database through two overrides of
 * DatabaseInitializerBase. OnCreate receives an open connection and passes a fixed series of
 * CREATE TABLE statements to the inherited CreateTable helper. The tables cover survey settings,
 * paradata, interview results, survey counters, sync history, translations, sampling points with
 * their addresses and contacts, response codes, raw results and audit logs. OnUpgrade instead
 * checks the stored version against DatabaseVersions constants and gives each pending migration's
 * UpDomain method to the inherited RunTransaction, one call per migration, in the order the blocks
 * are written.
 */
using System.Data;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Migrations;
using TordeRia;
using Serilog;

namespace Nfield.Capi.Client.Core.DataAccess
{
	/// <summary>
	/// Unlike MasterDatabaseInitializer, it hands a key to the base constructor and runs the
	/// UpDomain half of migrations that also have an UpMaster half.
	/// </summary>
	internal class DomainDatabaseInitializer : DatabaseInitializerBase
	{
		/// <summary>
		/// All four arguments go unchanged to the base constructor; the key argument is the only
		/// difference from the three-argument base call in MasterDatabaseInitializer.
		/// </summary>
		public DomainDatabaseInitializer(ILogger logger, IEnvironmentInfo environmentInfo, string databaseName, string key)
			: base(logger, environmentInfo, databaseName, key)
		{
		}

		protected override void OnCreate(IDbConnection connection)
		{
			// The null check runs before any CreateTable call, so a null connection throws before
			// a single table has been created.
			Ensure.ArgumentNotNull(connection, "connection");

		    // The composite key allows one Value per (SurveyId, Setting) pair, and Value is NOT
		    // NULL, so a setting that has no value is stored as no row at all.
		    CreateTable(connection,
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
							
		    // Keyed on (SurveyId, InterviewId, Type), so each interview holds at most one Value of
		    // each Type within a survey.
		    CreateTable(connection,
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

            // The key is InterviewId alone, so an interview id can appear only once here whatever
            // its survey; SurveyId is the only other required column. ClosedAnswerData,
            // OpenEndedAnswerData, ParaData, ResumeData, AuditLog, OriginalSample and
            // OriginalQuota each sit beside a BLOB column with the same name plus Signature, and
            // InterviewMetadataSignature has no data column beside it. IsIntermediate defaults to
            // 0, so a row inserted without that column reads as false.
            CreateTable(connection,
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
                                ResumeDataSignature BLOB NULL,
                                AuditLog TEXT NULL,
                                AuditLogSignature BLOB NULL,
                                OriginalSample TEXT NULL,
                                OriginalSampleSignature BLOB NULL,
                                OriginalQuota TEXT NULL,
                                OriginalQuotaSignature BLOB NULL)");

			// The four counter columns are NOT NULL and have no default, so every insert must give
			// Successful, Unsuccessful, TestInterviews and DroppedOutInterviews.
			// IsLastSyncSuccessful defaults to 1 when it is left out.
			CreateTable(connection, 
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

            // PRIMARY KEY(SyncHistoryId AUTOINCREMENT) makes SyncHistoryId an integer row id that
            // SQLite fills in when an insert leaves it out. With AUTOINCREMENT, an id is not
            // handed out again after its row is deleted.
            CreateTable(connection,
                @"
                            CREATE TABLE
                                SyncHistory
                            (
                                SyncHistoryId INTEGER NOT NULL,
                                SyncResult INTEGER NOT NULL,
                                LastSynchronization DATETIME NOT NULL,
                                InterviewerId TEXT NULL,
                                SurveyId TEXT NULL,
                                SyncType TEXT NOT NULL,
                                AppVersion INTEGER NULL,
                                PRIMARY KEY(SyncHistoryId AUTOINCREMENT))");

            // One TranslationText per (SurveyId, LanguageName, TranslationName); adding a second
            // text under the same three values violates the key.
            CreateTable(connection,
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

            // The key pairs SamplingPointId with SurveyId, so the same point id can appear in
            // several surveys. Addresses references this pair, and InterviewerId is required but
            // is not part of the key.
            CreateTable(connection,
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

            // The FOREIGN KEY names the same two columns as the SamplingPoints primary key, tying
            // each address to one sampling point of one survey. The three-column primary key lets
            // one AddressId appear under different sampling points, and Contacts references this
            // key.
            CreateTable(connection,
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

            // ContactId alone is the key, and the three-column FOREIGN KEY points at an Addresses
            // row, so one address can have many contacts. StartContactDate is the only required
            // date, and each DATETIME date has a TEXT column with a Local prefix beside it.
            // IsFinal defaults to 0.
            CreateTable(connection,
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

			// Keyed on ResponseCode alone with no SurveyId, so this table holds one description
			// and one set of flags per code.
			CreateTable(connection,
				@"
                            CREATE TABLE
                                ResponseCodes
                            (
                                ResponseCode INTEGER NOT NULL,
                                Description TEXT,
                                IsDefinite BOOLEAN,
                                IsSelectable BOOLEAN,
                                AllowAppointment BOOLEAN,
                            PRIMARY KEY (
                                ResponseCode))");

            // Same columns as ResponseCodes with SurveyId added to the key, so one code can carry
            // a different description and different flags in each survey.
            CreateTable(connection,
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

            // Uses the same AUTOINCREMENT key pattern as SyncHistory; inserts supply
            // InterviewerId, LogTime and Data and let SQLite fill in RawInterviewResultId.
            CreateTable(connection,
                @"
                            CREATE TABLE
                                RawInterviewResults
                            (
                                RawInterviewResultId INTEGER NOT NULL,
                                InterviewerId TEXT NOT NULL,
                                LogTime DATETIME NOT NULL,
                                Data TEXT NOT NULL,
                                PRIMARY KEY(RawInterviewResultId AUTOINCREMENT))");

            // The key is (InterviewId, SequentialOrder) and leaves SurveyId out, so a
            // SequentialOrder value can occur only once per InterviewId even across surveys.
            // ElapsedTime is declared DOUBLE, so SQLite stores it with REAL affinity.
            CreateTable(connection,
                @"
                            CREATE TABLE
                                SurveyAuditLogs
                            (
                                SurveyId TEXT NOT NULL,
                                InterviewId TEXT NOT NULL,
                                QuestionId TEXT NOT NULL,
                                SequentialOrder INTEGER NOT NULL,
                                ElapsedTime DOUBLE NOT NULL,
                                NavigationAction TEXT NOT NULL,
                                QuestionType TEXT NULL,
                                ActionDateTime TEXT NULL,
                                QuestionVariable TEXT NULL,
                            PRIMARY KEY (
                                InterviewId,
                                SequentialOrder))");
        }

		/// <summary>
		/// Every test uses the oldVersion passed in, and no step changes it, so each block is
		/// decided on its own. newVersion is only logged. A database stored at exactly
		/// CAPI_2021_Q1_Sprint_03 skips that block because each test is a strict less-than, and it
		/// runs only the blocks whose constant is larger than its stored value.
		/// </summary>
		protected override void OnUpgrade(long oldVersion, long newVersion)
		{
            Log.Information("Upgrading database from {0} to {1}", oldVersion, newVersion);

			if (oldVersion < DatabaseVersions.CAPI_2013_Q4_Sprint_11)
			{
                Log.Information("Running 'CAPI_2013_Q4_Sprint_11' migration");
                // UpDomain is passed as a method group, and RunTransaction decides how it is
                // invoked; each migration gets a separate RunTransaction call.
                RunTransaction(CAPI_2013_Q4_Sprint_11.UpDomain);
			}

            if (oldVersion < DatabaseVersions.CAPI_2014_Q1_Sprint_02)
            {
                Log.Information("Running 'CAPI_2014_Q1_Sprint_02' migration");
                RunTransaction(CAPI_2014_Q1_Sprint_02.UpDomain);
            }

            if (oldVersion < DatabaseVersions.CAPI_2014_Q2_Sprint_04)
            {
                Log.Information("Running 'CAPI_2014_Q2_Sprint_04' migration");
                RunTransaction(CAPI_2014_Q2_Sprint_04.UpDomain);
            }

            if (oldVersion < DatabaseVersions.CAPI_2014_Q4_Sprint_06)
            {
                Log.Information("Running 'CAPI_2014_Q4_Sprint_06' migration");
                RunTransaction(CAPI_2014_Q4_Sprint_06.UpDomain);

            }

            if (oldVersion < DatabaseVersions.CAPI_2015_Q1_Sprint_01)
            {
                Log.Information("Running 'CAPI_2015_Q1_Sprint_01' migration");
                RunTransaction(CAPI_2015_Q1_Sprint_01.UpDomain);
            }

            if (oldVersion < DatabaseVersions.CAPI_2015_Q1_Sprint_03)
            {
                Log.Information("Running 'CAPI_2015_Q1_Sprint_03' migration");
                RunTransaction(CAPI_2015_Q1_Sprint_03.UpDomain);
            }

            if (oldVersion < DatabaseVersions.CAPI_2015_Q1_Sprint_05)
            {
                Log.Information("Running 'CAPI_2015_Q1_Sprint_05' migration");
                RunTransaction(CAPI_2015_Q1_Sprint_05.UpDomain);

            }

            if (oldVersion < DatabaseVersions.CAPI_2015_Q3_Sprint_02)
            {
                Log.Information("Running 'CAPI_2015_Q3_Sprint_02' migration");
                RunTransaction(CAPI_2015_Q3_Sprint_02.UpDomain);
            }

            if (oldVersion < DatabaseVersions.CAPI_2015_Q3_Sprint_04)
            {
                Log.Information("Running 'CAPI_2015_Q3_Sprint_04' migration");
                RunTransaction(CAPI_2015_Q3_Sprint_04.UpDomain);

            }
            if (oldVersion < DatabaseVersions.CAPI_2016_Q2_Sprint_07)
            {
                Log.Information("Running 'CAPI_2016_Q2_Sprint_07' migration");
                RunTransaction(CAPI_2016_Q2_Sprint_07.UpDomain);
            }

            // The same less-than pattern applies to the hotfix constants; their blocks sit where
            // they are written, and that position, not the constant's value, decides when they
            // run.
            if (oldVersion < DatabaseVersions.CAPI_2017_Q4_Sprint_04_HOTFIX_01)
            {
                Log.Information("Running 'CAPI_2017_Q4_Sprint_04_HOTFIX_01' migration");
                RunTransaction(CAPI_2017_Q4_Sprint_04_HOTFIX_01.UpDomain);
            }

            if (oldVersion < DatabaseVersions.CAPI_2019_Q3_Sprint_03_Hotfix_02)
            {
                Log.Information("Running 'CAPI_2019_Q3_Sprint_03_Hotfix_02' migration");
                RunTransaction(CAPI_2019_Q3_Sprint_03_Hotfix_02.UpDomain);
            }
            
            if (oldVersion < DatabaseVersions.CAPI_2020_Q1_Sprint_02)
            {
                Log.Information("Running 'CAPI_2020_Q1_Sprint_02' migration");
                RunTransaction(CAPI_2020_Q1_Sprint_02.UpDomain);
            }

            if (oldVersion < DatabaseVersions.CAPI_2020_Q1_Sprint_04)
            {
                Log.Information("Running 'CAPI_2020_Q1_Sprint_04' migration");
                RunTransaction(CAPI_2020_Q1_Sprint_04.UpDomain);
            }            

            if (oldVersion < DatabaseVersions.CAPI_2020_Q1_Sprint_05)
            {
                Log.Information("Running 'CAPI_2020_Q1_Sprint_05' migration");
                RunTransaction(CAPI_2020_Q1_Sprint_05.UpDomain);
            }

            if (oldVersion < DatabaseVersions.CAPI_2020_Q2_Sprint_01)
            {
                Log.Information("Running 'CAPI_2020_Q2_Sprint_01' migration");
                RunTransaction(CAPI_2020_Q2_Sprint_01.UpDomain);
            }

            if (oldVersion < DatabaseVersions.CAPI_2021_Q1_Sprint_03)
            {
                Log.Information("Running 'CAPI_2021_Q1_Sprint_03' migration");
                RunTransaction(CAPI_2021_Q1_Sprint_03.UpDomain);
            }

            if (oldVersion < DatabaseVersions.CAPI_2022_P2_Sprint_04)
            {
                Log.Information("Running 'CAPI_2022_P2_Sprint_04' migration");
                RunTransaction(CAPI_2022_P2_Sprint_04.UpDomain);
            }

            // This is the last block. Blocks run top to bottom, so a step written after this one
            // runs after it whatever its constant's value.
            if (oldVersion < DatabaseVersions.CAPI_2023_P1_Sprint_03)
            {
                Log.Information("Running 'CAPI_2023_P1_Sprint_03' migration");
                RunTransaction(CAPI_2023_P1_Sprint_03.UpDomain);
            }
        }
	}
}
