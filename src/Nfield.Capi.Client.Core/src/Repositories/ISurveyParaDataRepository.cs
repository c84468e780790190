/*
 * Stores a JToken under a para data type string per survey and interview. It lists these back as
 * SurveyParaData and deletes them per survey.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface ISurveyParaDataRepository
    {
        IEnumerable<SurveyParaData> GetParaData(string surveyId, string interviewId);

        void DeleteAllParaDataForSurvey(string surveyId);

        void StoreParaData(string surveyId, string interviewId, string paraDataType, JToken value);
    }
}
