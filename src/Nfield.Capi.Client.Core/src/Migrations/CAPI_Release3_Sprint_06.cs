/*
 * Links interview results to sampling points and adds four per-sampling-point counters. All new
 * columns are nullable with no defaults, so existing rows hold NULL until written.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class CAPI_Release3_Sprint_06
    {
        public static void Up(IDbConnection db)
        {
            db.ExecSQL(@"ALTER TABLE InterviewResults ADD SamplingPointId TEXT NULL");
            db.ExecSQL(@"ALTER TABLE SamplingPoints ADD SuccessfulCount INTEGER");
            db.ExecSQL(@"ALTER TABLE SamplingPoints ADD UnsuccessfulCount INTEGER");
            db.ExecSQL(@"ALTER TABLE SamplingPoints ADD TestInterviews INTEGER");
            db.ExecSQL(@"ALTER TABLE SamplingPoints ADD DroppedOutInterviews INTEGER");
        }
    }
}
