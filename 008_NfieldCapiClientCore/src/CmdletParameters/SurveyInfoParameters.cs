/*
 * Wraps one SurveyInfo as a parameter, guarding the setter against null.
 */
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
  internal class SurveyInfoParameters : CmdletParametersBase
  {
    private SurveyInfo _surveyInfo;

    #region Browsable properties

    public SurveyInfo SurveyInfo
    {
      get
      {
        EnsureInitialized();
        return _surveyInfo;
      }
      set
      {
        Ensure.ArgumentNotNull(value, "SurveyInfo");
        _surveyInfo = value;
      }
    }

    #endregion

    /// <summary>
    /// ToString dereferences SurveyInfo, so it needs a SurveyInfo to have been assigned first.
    /// </summary>
    public override string ToString()
    {
      return "Survey id: {0}, survey type: {1}".FormatInvariant(SurveyInfo.SurveyId, SurveyInfo.SurveyType);
    }
  }
}
