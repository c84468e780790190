/*
 * Rebuilds Contacts so it carries a required InterviewerId column, then creates
 * SurveyResponseCodes keyed by survey and response code. Contacts is rebuilt rather than altered:
 * SQLite's ADD COLUMN cannot add a NOT NULL column without a default. The table is therefore
 * renamed aside, recreated with the new definition, refilled from the old rows and the old copy
 * dropped.
 */
using System.Data;

using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2013_Q4_Sprint_08
    {
        #region static methods

        public static void Up(IDbConnection db)
        {
            MigrateContactsTableUp(db);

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
            // Renaming frees the Contacts name for the new definition while keeping the existing
            // rows readable as Contacts_tmp.
            db.ExecSQL("ALTER TABLE Contacts RENAME TO Contacts_tmp");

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

            // Existing contacts get an empty string as InterviewerId, which satisfies NOT NULL
            // without knowing the interviewer. Columns are named on both sides, so their order in
            // the two tables does not need to match.
            db.ExecSQL(@"
                INSERT INTO Contacts
                    (AddressId, ContactId, InterviewerId, StartContactDate, StartContactLocation, 
                                EndContactDate, StartInterviewDate, EndInterviewDate, ResponseCode, IsFinal)
                SELECT
                    AddressId, ContactId, '', StartContactDate, StartContactLocation, 
                                EndContactDate, StartInterviewDate, EndInterviewDate, ResponseCode, IsFinal
                FROM
                    Contacts_tmp");

            // The copy is dropped only after its rows have been inserted into the new table.
            db.ExecSQL("DROP TABLE Contacts_tmp");
        }
        #endregion
    }
}
