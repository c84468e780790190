/*
 * Serializable paradata entry holding a survey id, interview id, a type string and a JSON value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.ClientData
{
  [Serializable]
  public class SurveyParaData
  {
    /// <summary>
    /// The constructor is the only place values are set, since the setters are private; the
    /// arguments are stored without any checks.
    /// </summary>
    public SurveyParaData(string surveyId, string interviewId, string paraDataType, JToken value)
    {
      SurveyId = surveyId;
      InterviewId = interviewId;
      ParaDataType = paraDataType;
      Value = value;
    }

    public string SurveyId { get; private set; }
    public string InterviewId { get; private set; }

    public string ParaDataType { get; private set; }
    
    public JToken Value { get; private set; }
  }
}
