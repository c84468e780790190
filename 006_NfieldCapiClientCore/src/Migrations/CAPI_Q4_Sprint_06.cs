/*
 * Rebuilds Addresses, Contacts and InterviewResults, in that order, each in the same four steps.
 * Each step renames the old table to a _tmp name, creates the new definition under the original
 * name, copies the rows across, then drops the temporary table. Addresses goes first because the
 * new Contacts table declares a foreign key to it. Each rebuild finishes its copy before its drop,
 * so old rows are removed only once they exist in the new table.
 */
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Entities;
using Nfield.Migrations;
using Nfield.Services.Entities;
using System;
using System.Data;
using System.Globalization;

namespace Nfield.Capi.Client.Core.Migrations
{
	internal static class CAPI_Q4_Sprint_06
	{
		public static void Up(IDbConnection db)
		{
            MigrateAddressesTableUp(db);
            MigrateContactsTableUp(db);
            MigrateInterviewResultsTableUp(db);
		}

        private static void MigrateAddressesTableUp(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE Addresses RENAME TO Addresses_tmp");
            // Details becomes nullable and AddedDate is added as the last column, which the INSERT
            // that follows relies on when it appends one value to SELECT * from the four-column
            // old table. That value is DateTime.UtcNow, read once and formatted as yyyy-MM-dd
            // HH:mm:ss with the invariant culture. Every migrated address therefore gets the same
            // AddedDate, in 24-hour form with no fractions or offset.
            db.ExecSQL(@"
                CREATE TABLE Addresses (
                        AddressId TEXT NOT NULL PRIMARY KEY,
                        SamplingPointId TEXT NOT NULL,
                        SurveyId TEXT NOT NULL,
                        Details TEXT NULL,
                        AddedDate DATETIME,
                        FOREIGN KEY (SamplingPointId, SurveyId) REFERENCES SamplingPoints (SamplingPointId, SurveyId)
                        )");

            // Add AddedDate to migrated addresses
            db.ExecSQL(string.Format(CultureInfo.InvariantCulture, @"INSERT INTO Addresses SELECT *, '{0:yyyy-MM-dd HH:mm:ss}' FROM Addresses_tmp", DateTime.UtcNow));

            db.ExecSQL(@"DROP TABLE Addresses_tmp");
        }

        private static void MigrateContactsTableUp(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE Contacts RENAME TO Contacts_tmp");
            // ResponseCode becomes nullable and IsFinal gains a default of 0. The single
            // ContactDate is replaced by start and end dates for both the contact and the
            // interview, plus a StartContactLocation.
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

            // Add StartContactDate and EndContactDate as migrated contact date
            db.ExecSQL(@"
                INSERT INTO Contacts
                    (ContactId, AddressId, StartContactDate, EndContactDate, ResponseCode, IsFinal)
                SELECT
                    ContactId, AddressId, ContactDate, ContactDate, ResponseCode, IsFinal
                FROM
                    Contacts_tmp");


            // Migrated contacts have StartContactDate and EndContactDate both equal to the old
            // ContactDate, so their span is zero; StartContactLocation and both interview dates
            // stay NULL.
            db.ExecSQL(@"DROP TABLE Contacts_tmp");
        }

        private static void MigrateInterviewResultsTableUp(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE InterviewResults RENAME TO InterviewResults_tmp");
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

            // Id is copied explicitly, so each migrated result keeps its original number instead
            // of receiving a new one. AddressId is filled from InterviewId, so each migrated
            // result carries its own interview identifier in that column.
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

            db.ExecSQL(@"DROP TABLE InterviewResults_tmp");
        }
	}
}
