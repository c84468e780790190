/*
 * Per-survey response codes: set or delete the whole list, fetch it, or get one by its integer
 * code. Unlike the domain repository, every call here takes a survey id.
 */
using System.Collections.Generic;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface ISurveyResponseCodesRepository
    {
        IEnumerable<SurveyResponseCodeModel> GetResponseCodesForSurvey(string surveyId);

        SurveyResponseCodeModel GetSingleResponseCodeForSurvey(string surveyId, int code);

        void SetResponseCodesForSurvey(string surveyId, IEnumerable<SurveyResponseCodeModel> responseCodes);

        void DeleteSurveyResponseCodes(string surveyId);
    }
}
