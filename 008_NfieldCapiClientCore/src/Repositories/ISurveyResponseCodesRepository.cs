/*
 * Contract for reading, replacing and deleting a survey's response codes, and for fetching a
 * single one by its integer code.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface ISurveyResponseCodesRepository
    {
        IEnumerable<SurveyResponseCode> GetResponseCodesForSurvey(string surveyId);

        SurveyResponseCode GetSingleResponseCodeForSurvey(string surveyId, int code);

        void SetResponseCodesForSurvey(string surveyId, IEnumerable<SurveyResponseCode> responseCodes);

        void DeleteSurveyResponseCodes(string surveyId);
    }
}
