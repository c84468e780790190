/*
 * Creates SamplingPoints, one row per sampling point and survey, holding its name, fieldwork
 * office, interviewer and quota text.
 */
using System.Data;
using Nfield.Capi.Client.Core.DataAccess;

namespace Nfield.Capi.Client.Core.Migrations
{
    static class CAPI_Release3_Sprint_05
    {
        public static void Up(IDbConnection db)
        {
            // The composite key (SamplingPointId, SurveyId) lets the same sampling point id appear
            // once per survey. It is the key that the Addresses foreign key references.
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
