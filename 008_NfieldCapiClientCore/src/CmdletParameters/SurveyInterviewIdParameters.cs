/*
 * Adds an interview id to the survey id parameters.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{

  internal class SurveyInterviewIdParameters : SurveyIdParameters
  {
    private string _interviewId;

    #region Browsable properties

    public string InterviewId
    {
      get
      {
        EnsureInitialized();
        return _interviewId;
      }
      // InterviewId is stored without a check.
      set { _interviewId = value; }
    }
    #endregion

    /// <summary>
    /// ToString builds the survey id text itself rather than calling base.ToString().
    /// </summary>
    public override string ToString()
    {
      return "Survey id: {0}, Interview id:{1}".FormatInvariant(SurveyId, InterviewId);
    }
  }
}
