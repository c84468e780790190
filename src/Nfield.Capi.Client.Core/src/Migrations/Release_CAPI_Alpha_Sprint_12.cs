/*
 * Adds a nullable InterviewerId to SyncHistory and Surveys so rows can be tied to one interviewer.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class Release_CAPI_Alpha_Sprint_12
    {
        public static void Up(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE SyncHistory ADD InterviewerId TEXT NULL");
            db.ExecSQL(@"ALTER TABLE Surveys ADD InterviewerId TEXT NULL");
        }
    }
}
