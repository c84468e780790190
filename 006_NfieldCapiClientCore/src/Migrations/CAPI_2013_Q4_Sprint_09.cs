/*
 * Adds nullable LastContactDate and AppointmentDate columns to Addresses; rows already present get
 * NULL in both, and nothing else in the table changes.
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
	/// CAPI migration scripts for Sprint 09.
	/// </summary>
	internal static class CAPI_2013_Q4_Sprint_09
	{
		public static void Up(IDbConnection db)
		{
            db.ExecSQL(@"ALTER TABLE Addresses ADD LastContactDate DATETIME NULL");
            db.ExecSQL(@"ALTER TABLE Addresses ADD AppointmentDate DATETIME NULL");
		}
	}
}
