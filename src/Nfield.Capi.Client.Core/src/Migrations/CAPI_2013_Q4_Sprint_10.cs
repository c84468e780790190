using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using TordeRia;
using TordeRia.DependencyInjection;

using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.FormsInterfaces;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2013_Q4_Sprint_10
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
        /// Copies only results whose SurveyId belongs to the domain's surveys, through the
        /// SurveyIds temp table.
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
WHERE oldDB.surveySettings.DomainId = @domainId ;";

        /// <summary>
        /// LocalAppointmentDate is new and is left NULL for copied rows.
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
        /// Contacts are filtered by address, not by survey, so the AddressIds temp table must
        /// already hold the domain's addresses. The Local* date columns start as NULL.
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
        /// Raw results are chosen by interviewer, and the interviewers are collected from the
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

        /// <summary>
        /// Filters by subquery on oldDB.Surveys instead of the SurveyIds temp table; both select
        /// the same domain's surveys.
        /// </summary>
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
        /// Only history rows with a SurveyId in the domain are copied; rows whose SurveyId is NULL
        /// are not carried into any domain database.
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

        /// <summary>
        /// Template for each new per-domain database. {0} is the user_version written into the new
        /// file, and {1} to {12} are the table scripts. The temp tables must be created before
        /// those scripts, because their filters use "IN SurveyIds", "IN AddressIds" and "IN
        /// InterviewerIds".
        /// </summary>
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

        #region static methods

        /// <summary>
        ///     The way the migration work is by creating a migration fomain database with original software version.
        ///     Then after this migration, we will overwrite the migrated database with the original and apply the Up on top of it.
        ///     Copy all rows from the original: per survey per domain db, tables:  A: RawInterviewResults (InterviewerIds)
        ///     Copy all rows from the original: per domain db, tables:  B: SurveyResponseCodes, Surveys
        ///     go through the rows of Surveys, to get the SurveyId and per table (B of original & B of migrated) & per SurveyId:
        ///     Copy all rows from the original: per survey per domain db, tables:  C: Addresses (AddressId)
        ///     Copy all rows from the original: per survey per domain db, tables:  D: ResponseCodes (ResponseCode)
        ///     Copy all rows from the original: per survey per domain db, tables:  E: Contacts (ContactId)
        ///     Copy all rows from the original: per survey per domain db, tables:  F: SamplingPoints (SampingPointId)
        ///     Copy all rows from the original: per survey per domain db, tables:  G: SurveyTranslations
        ///     Copy all rows from the original: per survey per domain db, tables:  H: SyncHistory
        ///     Copy all rows from the original: per survey per domain db, tables:  I: Surveys
        ///     Copy all rows from the original: per survey per domain db, tables:  J: InterviewResults
        ///     Copy all rows from the original: per survey per domain db, tables:  K: Paradata
        ///     Copy all rows from the original: per survey per domain db, tables:  L: SurveySettings
        /// </summary>
        /// <param name="connection"></param>
        /// <remarks>
        ///     We have to split database before the rename database proces because:
        ///     1. Rename process depends on how many rows on the database itself.
        ///     2. If we migrate the database after the rename process, it was already too late. 
        ///     Migration processs will depends on the new domain database.
        /// </remarks>
        public static void Up(IDbConnection connection)
        {
            // The split order below runs the SurveySettings script first and RawInterviewResults
            // last. Addresses come after SamplingPoints, so the foreign key target is created
            // first.
            TordeRia.Ensure.ArgumentNotNull(connection, "connection");

            // first we need to create a new database for each source system (domain) and copy the data to the other tables
            var splitScript = string.Format(
                CultureInfo.InvariantCulture,
                SplitDatabaseScript,
                203,
                CreateSurveySettingsTable,
                CreateParadataTable,
                CreateInterviewResultsTable,
                CreateSurveysTable,
                CreateSyncHistoryTable,
                CreateSurveyTranslationsTable,
                CreateSamplingPointsTable,
                CreateAddressesTable,
                CreateContactsTable,
                CreateResponseCodesTable,
                CreateSurveyResponseCodesTable,
                CreateRawInterviewResultsTable);
            
            // Builds one database per distinct DomainId in Users. With no users, no domain
            // database is created, yet the tables below are still dropped.
            var domainIds = DomainIds(connection);
            foreach (var domainId in domainIds)
            {
                // Each domain file name comes from the master connection string with
                // "CAPIClientDatabase" replaced, e.g. domain "X1" gives "CAPI_X1".
                using (var newDomainConnection = new Microsoft.Data.Sqlite.SqliteConnection(connection.ConnectionString.ReplaceOrdinal("CAPIClientDatabase", "CAPI_" + domainId)))
                {
                    newDomainConnection.Open();
                    var splitCommand = newDomainConnection.CreateCommand();
                    splitCommand.CommandText = splitScript;

                    var environmentInfo = DependencyResolverProvider.Current.Resolve<IEnvironmentInfo>();
                    splitCommand.Parameters.Add(new Microsoft.Data.Sqlite.SqliteParameter("@oldDb", environmentInfo.GetDatabasePath("CAPIClientDatabase")));
                    splitCommand.Parameters.Add(new Microsoft.Data.Sqlite.SqliteParameter("@domainId", domainId));
                    // The whole multi-statement script runs as a single command against the new
                    // domain database, with the master file attached as oldDB.
                    splitCommand.ExecuteNonQuery();
                }
            }

            // drop all tables here  (don't worry about the uniqueness in the database, those are already done at the 08 up step)
            connection.ExecSQL("DROP TABLE RawInterviewResults");
            // The shared tables are dropped from the master database only after every domain copy
            // has finished, because each copy reads them through oldDB.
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

        private static IEnumerable<string> DomainIds(IDbConnection db)
        {
            IList<string> domainIds = new List<string>();
            using (var cmd = db.CreateCommand())
            {
                // GROUP BY returns each DomainId once; GetString expects the value to be non-null.
                cmd.CommandText = "SELECT DomainId FROM Users GROUP BY DomainId";
                var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    domainIds.Add(reader.GetString(0));
                }
            }
            return domainIds;
        }

        #endregion
    }
}
