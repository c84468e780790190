/*
 * Creates the RawInterviewResults table, which has an autoincrement key, to hold an interviewer
 * id, a log time and a text payload for each row.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class CAPI_2013_Q4_Sprint_09_Bugfix
    {
        public static void Up(IDbConnection db)
        {
            db.ExecSQL(@"CREATE TABLE RawInterviewResults (
                        RawInterviewResultId INTEGER PRIMARY KEY AUTOINCREMENT,
                        InterviewerId TEXT NOT NULL,
                        LogTime DATETIME NOT NULL,
                        Data TEXT NOT NULL
                        )");
        }
    }
}
