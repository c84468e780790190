/*
 * Adds nullable work-package columns to Surveys and a nullable QuotaLevels column to
 * InterviewResults, and existing rows get NULL.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class Release_CAPI_Alpha_Sprint_09
    {
        public static void Up(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE Surveys ADD WorkPackage TEXT");
            db.ExecSQL(@"ALTER TABLE Surveys ADD WorkPackageDescription TEXT");
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD QuotaLevels TEXT");
        }
    }
}
