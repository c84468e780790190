/*
 * Splits the single shared database into one database per domain. Up asks DomainIds for the
 * distinct domain ids in Users. For each id it opens a new SQLite database whose name is derived
 * from the master connection string, and runs one combined script there. That script attaches the
 * shared database, copies the domain's rows table by table and stamps the new file's user_version.
 * Only after every domain has been copied are the twelve per-domain tables dropped from the shared
 * database; Users is not among them. The SQL constants are templates spliced into
 * SplitDatabaseScript in a fixed order, and they depend on temp tables that script creates first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Android.App;
using Mono.Data.Sqlcipher;
using TordeRia;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class CAPI_2013_Q4_Sprint_10
    {
        private const string CreateSurveysTable = @"
CREATE TABLE Surveys (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SurveyId TEXT NOT NULL,
    SurveyName TEXT NOT NULL,
    Successful INTEGER NOT NULL,
    Unsuccessful INTEGER NOT NULL,
    WorkPackage TEXT,
    WorkPackageDescription TEXT,
    TestInterviews INTEGER NOT NULL,
    DroppedOutInterviews INTEGER NOT NULL,
    InterviewerId TEXT NULL
); 
INSERT INTO Surveys 
SELECT
    Id, 
    SurveyId, 
    SurveyName, 
    Successful, 
    Unsuccessful, 
    WorkPackage, 
    WorkPackageDescription, 
    TestInterviews, 
    DroppedOutInterviews, 
    InterviewerId 
FROM oldDB.Surveys 
WHERE oldDB.Surveys.DomainId = @domainId;";

        /// <summary>
        /// Paradata follows the same pattern: DomainId is only the copy filter and is not kept in
        /// the new table, while Id values are kept.
        /// </summary>
        private const string CreateParadataTable = @"
CREATE TABLE Paradata (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SurveyId TEXT NOT NULL,
    InterviewId TEXT NOT NULL,
    Type TEXT NOT NULL,
    Value TEXT NOT NULL
);
INSERT INTO Paradata 
SELECT 
    Id, 
    SurveyId, 
    InterviewId, 
    Type, 
    Value 
FROM oldDB.Paradata 
WHERE oldDB.Paradata.DomainId = @domainId;";

        /// <summary>
        /// Interview results have no DomainId here, so they are picked through the SurveyIds temp
        /// table; copied IsIntermediate values are kept as they are, and the DEFAULT 0 only matters
        /// for later inserts that omit the column.
        /// </summary>
        private const string CreateInterviewResultsTable = @"
CREATE TABLE InterviewResults (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SurveyId TEXT NOT NULL,
    InterviewId TEXT NOT NULL,
    Reason INTEGER NULL,
    ClosedAnswerData TEXT NULL,
    OpenEndedAnswerData TEXT NULL,
    ResumeData BLOB NULL,
    QuotaLevels TEXT NULL,
    InterviewerId TEXT NULL,
    PartialSyncDone BOOLEAN NULL,
    IsTest BOOLEAN NULL,
    SamplingPointId TEXT NULL,
    AddressId TEXT NULL,
    IsIntermediate BOOLEAN DEFAULT 0
);
INSERT INTO InterviewResults 
SELECT 
    Id, 
    SurveyId, 
    InterviewId, 
    Reason, 
    ClosedAnswerData, 
    OpenEndedAnswerData, 
    ResumeData, 
    QuotaLevels, 
    InterviewerId, 
    PartialSyncDone, 
    IsTest, 
    SamplingPointId, 
    AddressId, 
    IsIntermediate
FROM oldDB.InterviewResults 
WHERE oldDB.InterviewResults.SurveyId IN SurveyIds;";

        /// <summary>
        /// SurveySettings keeps its Id values and is filtered by DomainId, which the new table no
        /// longer has.
        /// </summary>
        private const string CreateSurveySettingsTable = @"
CREATE TABLE SurveySettings (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SurveyId TEXT NOT NULL,
    Setting TEXT NOT NULL,
    Value TEXT NOT NULL                    
);
INSERT INTO SurveySettings 
SELECT 
    Id, 
    SurveyId, 
    Setting, 
    Value
FROM oldDB.SurveySettings
WHERE oldDB.SurveySettings.DomainId = @domainId ;";

        /// <summary>
        /// Addresses are picked through SurveyIds. LocalAppointmentDate is new here and left out of
        /// the column list, so every copied address gets NULL in it. The foreign key points at
        /// SamplingPoints, which the script creates and fills just before this table.
        /// </summary>
        private const string CreateAddressesTable = @"
CREATE TABLE Addresses (
     AddressId TEXT NOT NULL PRIMARY KEY,
     SamplingPointId TEXT NOT NULL,
     SurveyId TEXT NOT NULL,
     Details TEXT NULL,
     AddedDate DATETIME,
     LastContactDate DATETIME NULL,
     AppointmentDate DATETIME NULL,
     LocalAppointmentDate TEXT NULL,
     FOREIGN KEY (SamplingPointId, SurveyId) REFERENCES SamplingPoints (SamplingPointId, SurveyId)
);
INSERT INTO Addresses (
     AddressId,
     SamplingPointId,
     SurveyId,
     Details,
     AddedDate,
     LastContactDate,
     AppointmentDate)
SELECT 
     AddressId,
     SamplingPointId,
     SurveyId,
     Details,
     AddedDate,
     LastContactDate,
     AppointmentDate
FROM oldDB.Addresses 
WHERE oldDB.Addresses.SurveyId IN SurveyIds;";

        /// <summary>
        /// Contacts are picked through the AddressIds temp table, so a contact goes to the same
        /// domain database as its address; the four local date columns such as
        /// LocalStartContactDate are not copied and start out NULL.
        /// </summary>
        private const string CreateContactsTable = @"
CREATE TABLE Contacts (
    ContactId TEXT NOT NULL PRIMARY KEY,
    AddressId TEXT NOT NULL,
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
    FOREIGN KEY (AddressId) REFERENCES Addresses (AddressId)
);
INSERT INTO Contacts (
    ContactId,
    AddressId,
    InterviewerId,
    StartContactDate,
    StartContactLocation,
    EndContactDate,
    StartInterviewDate,
    EndInterviewDate,
    ResponseCode,
    IsFinal)
SELECT 
    ContactId,
    AddressId,
    InterviewerId,
    StartContactDate,
    StartContactLocation,
    EndContactDate,
    StartInterviewDate,
    EndInterviewDate,
    ResponseCode,
    IsFinal
FROM oldDB.Contacts 
WHERE oldDB.Contacts.AddressId IN AddressIds;";

        /// <summary>
        /// RawInterviewResults has no survey or domain column, so rows are chosen by InterviewerId
        /// through the InterviewerIds temp table, which holds the interviewers found in this
        /// domain's interview results.
        /// </summary>
        private const string CreateRawInterviewResultsTable = @"
CREATE TABLE RawInterviewResults (
    RawInterviewResultId INTEGER PRIMARY KEY AUTOINCREMENT,
    InterviewerId TEXT NOT NULL,
    LogTime DATETIME NOT NULL,
    Data TEXT NOT NULL
);
INSERT INTO RawInterviewResults
SELECT
    RawInterviewResultId,
    InterviewerId,
    LogTime,
    Data
FROM oldDB.RawInterviewResults 
WHERE oldDB.RawInterviewResults.InterviewerId IN InterviewerIds;";

        /// <summary>
        /// The new primary key is ResponseCode alone, so within one domain each code may appear
        /// only once, or the INSERT fails.
        /// </summary>
        private const string CreateResponseCodesTable = @"
CREATE TABLE ResponseCodes (
    ResponseCode INTEGER NOT NULL,
    Description TEXT,
    PRIMARY KEY (ResponseCode)
);
INSERT INTO ResponseCodes
SELECT
    ResponseCode, 
    Description 
FROM oldDB.ResponseCodes  
WHERE oldDB.ResponseCodes.DomainId = @domainId;";

        /// <summary>
        /// SamplingPoints are copied through SurveyIds under the composite key (SamplingPointId,
        /// SurveyId) that Addresses references; ImageFileName is new and stays NULL for copied
        /// rows.
        /// </summary>
        private const string CreateSamplingPointsTable = @"
CREATE TABLE SamplingPoints (
    SamplingPointId TEXT NOT NULL,
    SurveyId TEXT NOT NULL,
    Name TEXT NOT NULL,
    Description TEXT,
    FieldworkOfficeId TEXT NOT NULL,
    FieldworkOfficeName TEXT,
    InterviewerId TEXT NOT NULL,
    Quota TEXT,
    ImageFileName TEXT NULL,
    SuccessfulCount INTEGER,
    UnsuccessfulCount INTEGER,
    TestInterviews INTEGER,
    DroppedOutInterviews INTEGER,
    PRIMARY KEY (SamplingPointId, SurveyId)
);
INSERT INTO SamplingPoints (
    SamplingPointId,
    SurveyId,
    Name,
    Description,
    FieldworkOfficeId,
    FieldworkOfficeName,
    InterviewerId,
    Quota,
    SuccessfulCount,
    UnsuccessfulCount,
    TestInterviews,
    DroppedOutInterviews)
SELECT
    SamplingPointId,
    SurveyId,
    Name,
    Description,
    FieldworkOfficeId,
    FieldworkOfficeName,
    InterviewerId,
    Quota,
    SuccessfulCount,
    UnsuccessfulCount,
    TestInterviews,
    DroppedOutInterviews
FROM oldDB.SamplingPoints 
WHERE oldDB.SamplingPoints.SurveyId IN SurveyIds;";

        private const string CreateSurveyResponseCodesTable = @"
CREATE TABLE SurveyResponseCodes (
    SurveyId TEXT NOT NULL,
    ResponseCode INTEGER NOT NULL,
    Description TEXT,
    IsDefinite BOOLEAN,
    IsSelectable BOOLEAN,
    AllowAppointment BOOLEAN,
    PRIMARY KEY (SurveyId, ResponseCode)
);
INSERT INTO SurveyResponseCodes
SELECT
    SurveyId,
    ResponseCode,
    Description,
    IsDefinite,
    IsSelectable,
    AllowAppointment
FROM oldDB.SurveyResponseCodes
WHERE oldDB.SurveyResponseCodes.SurveyId IN (SELECT SurveyId FROM oldDB.Surveys WHERE oldDB.Surveys.DomainId = @domainId);";

        /// <summary>
        /// Translations follow their surveys through SurveyIds and keep their Id values.
        /// </summary>
        private const string CreateSurveyTranslationsTable = @"
CREATE TABLE SurveyTranslations (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SurveyId TEXT NOT NULL,
    LanguageName TEXT NOT NULL,
    TranslationName TEXT NOT NULL,
    TranslationText TEXT NOT NULL                    
);
INSERT INTO SurveyTranslations
SELECT
    Id,
    SurveyId,
    LanguageName,
    TranslationName,
    TranslationText
FROM oldDB.SurveyTranslations
WHERE oldDB.SurveyTranslations.SurveyId IN SurveyIds;";

        /// <summary>
        /// Only history rows tied to one of the domain's surveys are copied; a row whose SurveyId
        /// is NULL matches no id in SurveyIds and is not carried over.
        /// </summary>
        private const string CreateSyncHistoryTable = @"
CREATE TABLE SyncHistory (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Successful BOOLEAN NOT NULL,
    LastSynchronization DATETIME NOT NULL,
    InterviewerId TEXT NULL,
    SurveyId TEXT NULL,
    SyncType TEXT NOT NULL,
    AppVersion INTEGER NULL
);
INSERT INTO SyncHistory
SELECT 
    Id,
    Successful,
    LastSynchronization,
    InterviewerId,
    SurveyId,
    SyncType,
    AppVersion
FROM oldDB.SyncHistory
WHERE oldDB.SyncHistory.SurveyId IN SurveyIds;";

        private const string SplitDatabaseScript = @"
PRAGMA user_version = {0};
ATTACH DATABASE @oldDb AS oldDB KEY '';

-- create some temp tables which are used as variables in the migration queries
CREATE TEMP TABLE SurveyIds AS SELECT SurveyId FROM oldDB.Surveys WHERE oldDB.Surveys.DomainId = @domainId;

CREATE TEMP TABLE InterviewerIds AS SELECT InterviewerId FROM oldDB.InterviewResults WHERE oldDB.InterviewResults.SurveyId IN SurveyIds;

CREATE TEMP TABLE AddressIds AS SELECT AddressId FROM oldDB.Addresses WHERE oldDB.Addresses.SurveyId IN SurveyIds;

{1}
{2}
{3}
{4}
{5}
{6}
{7}
{8}
{9}
{10}
{11}
{12}
";

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "parameters can never be supplied by the user")]
        public static void Up(IDbConnection connection)
        {
            Ensure.ArgumentNotNull(connection, "connection");

            // The script is built once and reused for every domain, with only the bound parameters
            // changing; SamplingPoints comes before Addresses and Addresses before Contacts,
            // matching their foreign-key chain.
            var script = string.Format(CultureInfo.InvariantCulture, SplitDatabaseScript,
                // 0: new version
                203,
                // 1 - 12: table create scripts
                CreateSurveySettingsTable, CreateParadataTable, CreateInterviewResultsTable, CreateSurveysTable, 
                CreateSyncHistoryTable, CreateSurveyTranslationsTable, CreateSamplingPointsTable, CreateAddressesTable,
                CreateContactsTable, CreateResponseCodesTable, CreateSurveyResponseCodesTable, CreateRawInterviewResultsTable);

            // Domain ids are read in full before any new database is created; if Users is empty,
            // no domain database is made, yet the drops below still run.
            var domains = DomainIds(connection);

            foreach (var domainId in domains)
            {
                // The domain database is named by replacing the literal CAPIClientDatabase in the
                // master connection string, so domain id abc gives CAPI_abc while all other
                // connection settings are reused.
                var newDbConnectionString = connection.ConnectionString.Replace("CAPIClientDatabase", "CAPI_" + domainId);

                using (var newConnection = new SqliteConnection(newDbConnectionString))
                {
                    newConnection.Open();

                    var newDb = newConnection.CreateCommand();
                    newDb.CommandText = script;
                    // @oldDb supplies the file path of the shared database for the ATTACH
                    // statement, and @domainId feeds every domain filter in the script.
                    newDb.Parameters.Add(new SqliteParameter("@oldDb", Application.Context.GetDatabasePath("CAPIClientDatabase")));
                    newDb.Parameters.Add(new SqliteParameter("@domainId", domainId));

                    // The whole multi-statement script goes out in one call; an exception here
                    // leaves Up before the drops, so the shared tables still hold their data.
                    newDb.ExecuteNonQuery();
                }
            }

            // These drops run on the shared database only after every domain copy has finished;
            // Contacts and Addresses are dropped before the tables they reference.
            connection.ExecSQL("DROP TABLE RawInterviewResults");
            connection.ExecSQL("DROP TABLE SurveyResponseCodes");
            connection.ExecSQL("DROP TABLE ResponseCodes");
            connection.ExecSQL("DROP TABLE Contacts");
            connection.ExecSQL("DROP TABLE Addresses");
            connection.ExecSQL("DROP TABLE SamplingPoints");
            connection.ExecSQL("DROP TABLE SurveyTranslations");
            connection.ExecSQL("DROP TABLE SyncHistory");
            connection.ExecSQL("DROP TABLE Surveys");
            connection.ExecSQL("DROP TABLE InterviewResults");
            connection.ExecSQL("DROP TABLE Paradata");
            connection.ExecSQL("DROP TABLE SurveySettings");
        }

        /// <summary>
        /// Returns each distinct DomainId in Users; the list is filled completely before it is
        /// returned, so the caller iterates a finished list rather than a live reader.
        /// </summary>
        private static IEnumerable<string> DomainIds(IDbConnection db)
        {
            IList<string> domains = new List<string>();
            using (var cmd = db.CreateCommand())
            {
                // GROUP BY collapses repeated ids, so each domain is migrated once.
                cmd.CommandText = "SELECT DomainId FROM Users GROUP BY DomainId";

                var res = cmd.ExecuteReader();
                while (res.Read())
                {
                    domains.Add(res.GetString(0));
                }
            }

            return domains;
        }

    }
}
