/*
 * Rebuilds Addresses and Contacts so that both carry SamplingPointId and SurveyId in their keys.
 * Both old tables are renamed first, which frees the original names. Addresses is then recreated
 * and filled before Contacts, because the new Contacts rows take SamplingPointId and SurveyId from
 * the new Addresses rows through a join, and its foreign key points at them. The temporary tables
 * are dropped only after both copies have finished.
 */
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.DataAccess;
using TordeRia.Utilities.Core;
using System.Data;
using Nfield.Migrations;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class CAPI_2015_Q1_Sprint_03
    {
        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE Contacts RENAME TO Contacts_tmp");
            db.ExecSQL("ALTER TABLE Addresses RENAME TO Addresses_tmp");
            MigrateAddressesTableUp(db);
            MigrateContactsTableUp(db);
            db.ExecSQL("DROP TABLE Contacts_tmp");
            db.ExecSQL("DROP TABLE Addresses_tmp");
        }

        private static void MigrateAddressesTableUp(IDbConnection db)
        {
            // The primary key becomes the triple of AddressId, SamplingPointId and SurveyId, so
            // one AddressId may now appear under several sampling points or surveys.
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

            // Copies by column position, so Addresses_tmp must hold exactly the ten columns of the
            // new table in the same order; a different column count makes the INSERT fail.
            db.ExecSQL(@"INSERT INTO Addresses SELECT * FROM Addresses_tmp");
        }

        private static void MigrateContactsTableUp(IDbConnection db)
        {
            db.ExecSQL(@"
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

            // The inner join copies only contacts whose AddressId is found in Addresses, filling
            // SamplingPointId and SurveyId from the matching address. A contact whose AddressId
            // matches no address is not copied and is lost when Contacts_tmp is dropped. One whose
            // AddressId matches two address rows is inserted twice, and the ContactId primary key
            // rejects the second copy.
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
