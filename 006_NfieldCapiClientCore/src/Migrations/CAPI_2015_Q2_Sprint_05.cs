/*
 * Adds a NeedsServerAuthentication flag to Users through UpMaster; every existing user gets 0 from
 * the column default.
 */
using Nfield.Migrations;
using Nfield.Capi.Client.DataAccess;
using Nfield.Capi.Client.Core.DataAccess;
using System.Data;

namespace Nfield.Capi.Client.Core.Migrations
{
	internal static class CAPI_2015_Q2_Sprint_05
	{
        public static void UpMaster(IDbConnection db)
        {
            db.ExecSQL("ALTER TABLE Users ADD NeedsServerAuthentication BOOLEAN default 0");
        }
	}
}
