/*
 * Rebuilds Addresses and Contacts so that both carry SamplingPointId and SurveyId. Both old tables
 * are renamed to _tmp first. The new Addresses, keyed by address, sampling point and survey, is
 * created and filled before Contacts, whose foreign key references it. Each contact's
 * SamplingPointId and SurveyId are taken from its address through a join rather than from
 * Contacts_tmp. The _tmp tables are dropped only at the end.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2015_Q1_Sprint_03
    {
        public static void UpDomain(IDbConnection db)
        {
            // Both renames run before any CREATE, so neither new table collides with a name that
            // still exists.
            db.ExecSQL(@"ALTER TABLE Contacts RENAME TO Contacts_tmp");
            db.ExecSQL(@"ALTER TABLE Addresses RENAME TO Addresses_tmp");

            // Addresses must be built first, because the Contacts copy joins against the new
            // Addresses and not Addresses_tmp.
            MigrateAddressesTableUp(db);
            MigrateContactsTableUp(db);

            // The drops come after both copies have finished reading from the _tmp tables.
            db.ExecSQL(@"DROP TABLE Contacts_tmp");
            db.ExecSQL(@"DROP TABLE Addresses_tmp");
        }

        private static void MigrateAddressesTableUp(IDbConnection db)
        {
            db.ExecSQL(@"
                CREATE TABLE Addresses (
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
                     PRIMARY KEY (AddressId, SamplingPointId, SurveyId),
                     FOREIGN KEY (SamplingPointId, SurveyId) REFERENCES SamplingPoints (SamplingPointId, SurveyId)
                );");

            // SELECT * copies by position, so Addresses_tmp must have exactly these ten columns in
            // this order. The key rejects any duplicate (AddressId, SamplingPointId, SurveyId)
            // triple.
            db.ExecSQL("INSERT INTO Addresses SELECT * FROM Addresses_tmp");
        }

        private static void MigrateContactsTableUp(IDbConnection db)
        {
            // ContactId alone is the primary key. The foreign key ties each contact to one address
            // triple.
            db.ExecSQL(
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

            // The inner join leaves out any contact whose AddressId has no address row. A contact
            // whose AddressId appears under several sampling points or surveys yields one row per
            // match, and because ContactId is the key, such a repeat makes the insert fail. For
            // example, contact C1 on address A1, where A1 is stored for surveys S1 and S2,
            // produces two C1 rows.
            db.ExecSQL(@"
                INSERT INTO Contacts 
                    (ContactId, AddressId, SamplingPointId, SurveyId, InterviewerId, 
                    StartContactDate, LocalStartContactDate, StartContactLocation, EndContactDate, LocalEndContactDate, 
                    StartInterviewDate, LocalStartInterviewDate, EndInterviewDate, LocalEndInterviewDate, ResponseCode, IsFinal)
                SELECT 
                    C.ContactId, C.AddressId, A.SamplingPointId, A.SurveyId, C.InterviewerId, 
                    C.StartContactDate, C.LocalStartContactDate, C.StartContactLocation, C.EndContactDate, C.LocalEndContactDate, 
                    C.StartInterviewDate, C.LocalStartInterviewDate, C.EndInterviewDate, C.LocalEndInterviewDate, C.ResponseCode, C.IsFinal 
                FROM Addresses AS A
                INNER JOIN Contacts_tmp AS C
                ON A.AddressId = C.AddressId");
        }
    }
}
