/*
 * Base parameter class holding a survey id, used by several sync and upload parameter classes.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{

  internal class SurveyIdParameters : CmdletParametersBase
  {
    private string _surveyId;

    #region Browsable properties

    public string SurveyId
    {
      get
      {
        EnsureInitialized();
        return _surveyId;
      }
      // The id is checked with Ensure.ArgumentNotNullOrEmptyString before it is stored.
      set
      {
        Ensure.ArgumentNotNullOrEmptyString(value, "SurveyId");
        _surveyId = value;
      }
    }
    #endregion

    /// <summary>
    /// Subclasses reuse this text through base.ToString().
    /// </summary>
    public override string ToString()
    {
      return "Survey id: {0}".FormatInvariant(SurveyId);
    }
  }
}
