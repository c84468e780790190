/*
 * Adds two nullable date columns, LastContactDate and AppointmentDate, to Addresses, leaving both
 * NULL in every existing row.
 */
using System.Data;

using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2013_Q4_Sprint_09
    {
        #region static methods

        public static void Up(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE Addresses ADD LastContactDate DATETIME NULL");

            db.ExecSQL("ALTER TABLE Addresses ADD AppointmentDate DATETIME NULL");
        }

        #endregion
    }
}
