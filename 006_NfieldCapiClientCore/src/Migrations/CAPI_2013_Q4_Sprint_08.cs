/*
 * Rebuilds the Contacts table to add a required InterviewerId column, then creates a
 * SurveyResponseCodes table. The rebuild renames the old table to Contacts_tmp and creates the new
 * one under the original name. It copies every row across, and only then drops the temporary
 * table, so the rows always exist in at least one table.
 */
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Entities;
using Nfield.Migrations;
using Nfield.Services.Entities;
using System.Data;
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Core.Migrations
{
	/// <summary>
	/// CAPI migration scripts for Sprint 08.
	/// </summary>
	internal static class CAPI_2013_Q4_Sprint_08
	{
		public static void Up(IDbConnection db)
		{
            MigrateContactsTableUp(db);
			// The composite key lets each ResponseCode appear once per survey; inserting the same
			// SurveyId and ResponseCode pair twice fails.
			db.ExecSQL(@"
                    CREATE TABLE SurveyResponseCodes (
                        SurveyId TEXT NOT NULL,
                        ResponseCode INTEGER NOT NULL,
                        Description TEXT,
                        IsDefinite BOOLEAN,
                        IsSelectable BOOLEAN,
                        AllowAppointment BOOLEAN,
                        PRIMARY KEY (SurveyId, ResponseCode)
                        )");
		}

        private static void MigrateContactsTableUp(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE Contacts RENAME TO Contacts_tmp");
            // InterviewerId is NOT NULL with no default, so the copy below has to supply a value
            // for it explicitly.
            db.ExecSQL(@"
                    CREATE TABLE Contacts (
                        ContactId TEXT NOT NULL PRIMARY KEY,
                        AddressId TEXT NOT NULL,
                        InterviewerId TEXT NOT NULL,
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
                    (AddressId, ContactId, InterviewerId, StartContactDate, StartContactLocation, 
                                EndContactDate, StartInterviewDate, EndInterviewDate, ResponseCode, IsFinal)
                SELECT
                    AddressId, ContactId, '', StartContactDate, StartContactLocation, 
                                EndContactDate, StartInterviewDate, EndInterviewDate, ResponseCode, IsFinal
                FROM
                    Contacts_tmp");

            // Dropped only after the INSERT has copied every row; migrated contacts carry an empty
            // string as their InterviewerId.
            db.ExecSQL("DROP TABLE Contacts_tmp");
        }
	}
}
