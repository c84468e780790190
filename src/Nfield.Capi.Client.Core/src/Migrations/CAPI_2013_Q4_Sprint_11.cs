/*
 * UpDomain adds an appointment end date and its local-text form to Addresses. UpMaster creates a
 * Domains table mapping each domain to a database id, and adds a Vault column to Users.
 */
using System.Data;

using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2013_Q4_Sprint_11
    {
        #region static methods

        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE Addresses ADD AppointmentEndDate DATETIME NULL");

            db.ExecSQL("ALTER TABLE Addresses ADD LocalAppointmentEndDate TEXT NULL");
        }

        public static void UpMaster(IDbConnection db)
        {
            db.ExecSQL(@"CREATE TABLE Domains (
                        DomainId TEXT NOT NULL PRIMARY KEY,
                        DatabaseId TEXT NOT NULL)");

            db.ExecSQL("ALTER TABLE Users ADD Vault TEXT");
        }

        #endregion
    }
}
