/*
 * Adds a nullable SamplingPointId to InterviewResults and four integer counters to SamplingPoints.
 * The counters have no default, so sampling points that already exist hold NULL in each until a
 * value is written.
 */
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Entities;
using Nfield.Migrations;
using Nfield.Services.Entities;
using System.Data;

namespace Nfield.Capi.Client.Core.Migrations
{
	internal static class CAPI_Release3_Sprint_06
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
