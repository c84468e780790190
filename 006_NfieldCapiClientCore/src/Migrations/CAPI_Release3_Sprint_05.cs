/*
 * Creates the SamplingPoints table, keyed on SamplingPointId together with SurveyId, so one
 * sampling point identifier can recur across surveys but only once within a survey. Name,
 * FieldworkOfficeId and InterviewerId are required. Description, FieldworkOfficeName and Quota may
 * be NULL, and Quota is kept as text.
 */
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Entities;
using Nfield.Migrations;
using Nfield.Services.Entities;
using System.Data;

namespace Nfield.Capi.Client.Core.Migrations
{
	internal static class CAPI_Release3_Sprint_05
	{
        public static void Up(IDbConnection db)
        {
            db.ExecSQL(@"CREATE TABLE SamplingPoints (
                                                        SamplingPointId TEXT NOT NULL,
                                                        SurveyId TEXT NOT NULL,
                                                        Name TEXT NOT NULL,
                                                        Description TEXT,
                                                        FieldworkOfficeId TEXT NOT NULL,
                                                        FieldworkOfficeName TEXT,
                                                        InterviewerId TEXT NOT NULL,
                                                        Quota TEXT,
                                                        PRIMARY KEY (SamplingPointId, SurveyId)
                                                     )");
        }
	}
}
