/*
 * Rebuilds Addresses, Contacts and InterviewResults with new schemas, each by renaming the table
 * to a _tmp copy, creating the new table, copying rows across and dropping the copy. Addresses
 * gains AddedDate, stamped on all existing rows with the UTC time the migration runs. Contacts
 * replaces a single ContactDate with start and end contact dates and adds location and
 * interview-date columns. InterviewResults gains AddressId and IsIntermediate.
 */
using System;
using System.Data;
using System.Globalization;

using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_Q4_Sprint_06
    {
        #region static methods

        public static void Up(IDbConnection db)
        {
            MigrateAddressesTableUp(db);
            MigrateContactsTableUp(db);
            MigrateInterviewResultsTableUp(db);
        }

        private static void MigrateAddressesTableUp(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE Addresses RENAME TO Addresses_tmp");

            db.ExecSQL(@"
                CREATE TABLE Addresses (
                        AddressId TEXT NOT NULL PRIMARY KEY,
                        SamplingPointId TEXT NOT NULL,
                        SurveyId TEXT NOT NULL,
                        Details TEXT NULL,
                        AddedDate DATETIME,
                        FOREIGN KEY (SamplingPointId, SurveyId) REFERENCES SamplingPoints (SamplingPointId, SurveyId)
                        )");

            // SELECT * appends the timestamp as the last value, so this insert needs Addresses_tmp
            // to hold exactly the first four columns of the new table in the same order. All
            // existing addresses receive the same AddedDate, written as year-month-day then
            // 24-hour hours:minutes:seconds.
            db.ExecSQL(string.Format(CultureInfo.InvariantCulture,
                "INSERT INTO Addresses SELECT *, '{0:yyyy-MM-dd HH:mm:ss}' FROM Addresses_tmp",
                DateTime.UtcNow));

            db.ExecSQL("DROP TABLE Addresses_tmp");
        }

        private static void MigrateContactsTableUp(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE Contacts RENAME TO Contacts_tmp");

            db.ExecSQL(@"
                CREATE TABLE Contacts (
                        ContactId TEXT NOT NULL PRIMARY KEY,
                        AddressId TEXT NOT NULL,
                        StartContactDate DATETIME NOT NULL,
                        StartContactLocation TEXT NULL,
                        EndContactDate DATETIME NULL,
                        StartInterviewDate DATETIME NULL,
                        EndInterviewDate DATETIME NULL,
                        ResponseCode INTEGER NULL,
                        IsFinal BOOLEAN DEFAULT 0,
                        FOREIGN KEY (AddressId) REFERENCES Addresses (AddressId)
                        )");

            // The old ContactDate fills both StartContactDate and EndContactDate, so each migrated
            // contact starts and ends at the same moment. StartContactLocation and both interview
            // dates stay NULL.
            db.ExecSQL(@"
                INSERT INTO Contacts
                    (ContactId, AddressId, StartContactDate, EndContactDate, ResponseCode, IsFinal)
                SELECT
                    ContactId, AddressId, ContactDate, ContactDate, ResponseCode, IsFinal
                FROM
                    Contacts_tmp");

            db.ExecSQL("DROP TABLE Contacts_tmp");
        }

        private static void MigrateInterviewResultsTableUp(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE InterviewResults RENAME TO InterviewResults_tmp");

            db.ExecSQL(@"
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
                        IsIntermediate BOOLEAN DEFAULT 0)");

            // Ids are copied unchanged, so rows keep their identity, and AUTOINCREMENT numbers new
            // rows after the highest copied Id. IsIntermediate is set to 0, and AddressId is
            // filled from InterviewId for every migrated row.
            db.ExecSQL(@"
                INSERT INTO InterviewResults
                    (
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
                        IsIntermediate,
                        AddressId
                    )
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
                    0,   -- Value for IsIntermediate for migrated records; when 0 the old flow is not effected.
                    InterviewId
                FROM
                    InterviewResults_tmp");

            db.ExecSQL("DROP TABLE InterviewResults_tmp");
        }

        #endregion
    }
}
