/*
 * Serializable para data entry: survey and interview ids, a type name and a JSON value. The
 * parameterless constructor leaves all four null, and the private setters keep outside code from
 * changing them afterwards.
 */
using Newtonsoft.Json.Linq;
using System;
namespace Nfield.Capi.Client.Core.ClientData
{
    [Serializable]
    public class SurveyParaData
    {
        public SurveyParaData()
        {
        }

        public SurveyParaData(string surveyId, string interviewId, string paraDataType, JToken value)
        {
            this.SurveyId = surveyId;
            this.InterviewId = interviewId;
            this.ParaDataType = paraDataType;
            this.Value = value;
        }

        public string SurveyId { get; private set; }
        public string InterviewId { get; private set; }
        public string ParaDataType { get; private set; } 
        public JToken Value { get; private set; }
    }
}
