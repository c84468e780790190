/*
 * Wraps one Survey as a parameter, guarding the setter against null.
 */
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
  internal class SurveyParameters : CmdletParametersBase
  {
    private Survey _survey;

    #region Browsable properties

    public Survey Survey
    {
      get
      {
        EnsureInitialized();
        return _survey;
      }
      set
      {
        Ensure.ArgumentNotNull(value, "Survey");
        _survey = value;
      }
    }
    #endregion

    /// <summary>
    /// ToString reads SurveyId and InterviewerId from the Survey, so a Survey must be set first.
    /// </summary>
    public override string ToString()
    {
      return "Survey id: {0}, interviewer id: {1}".FormatInvariant(Survey.SurveyId, Survey.InterviewerId);
    }
  }
}
