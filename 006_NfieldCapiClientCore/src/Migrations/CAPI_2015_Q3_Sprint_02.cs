/*
 * Adds an integer AssignedInterviewerCount column to SamplingPoints; its default of 0 fills the
 * existing rows.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    internal static class CAPI_2015_Q3_Sprint_02
    {
        public static void UpDomain(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE SamplingPoints ADD AssignedInterviewerCount INTEGER default 0");
        }
    }
}
