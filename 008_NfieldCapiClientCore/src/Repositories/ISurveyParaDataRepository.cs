/*
 * Contract for storing para data per survey and interview as a typed Json.NET JToken, reading it
 * back per interview, and deleting all of it for a survey.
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
