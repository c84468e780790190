/*
 * Adds a nullable integer DbVersion column to the Domains table; existing rows receive NULL.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2014_Q2_Sprint_01
    {
        internal static void UpMaster(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE Domains
                         ADD DbVersion INTEGER");
        }
    }
}
