/*
 * Adds a nullable AppVersion integer to SyncHistory; rows already recorded hold NULL in it.
 */
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Entities;
using Nfield.Migrations;
using Nfield.Services.Entities;
using System.Data;

namespace Nfield.Capi.Client.Core.Migrations
{
	internal static class CAPI_Release3_Sprint_04
	{
        public static void Up(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE SyncHistory ADD AppVersion INTEGER NULL");
        }
	}
}
