/*
 * Creates RawInterviewResults, where each row holds an interviewer id, a log time and text data
 * under an auto-incremented id.
 */
using System.Data;

using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2013_Q4_Sprint_09_Bugfix
    {
        #region static methods

        public static void Up(IDbConnection db)
        {
            db.ExecSQL(@"CREATE TABLE RawInterviewResults (
                        RawInterviewResultId INTEGER PRIMARY KEY AUTOINCREMENT,
                        InterviewerId TEXT NOT NULL,
                        LogTime DATETIME NOT NULL,
                        Data TEXT NOT NULL
                        )");
        }

        #endregion
    }
}
