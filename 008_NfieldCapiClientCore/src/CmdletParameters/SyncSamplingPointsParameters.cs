/*
 * Adds a sampling point id to the survey id parameters, checked by Ensure for null or empty.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{

  internal sealed class SyncSamplingPointsParameters : SurveyIdParameters
  {
    private string _samplingPointId;

    #region Browsable properties

    public string SamplingPointId
    {
      get
      {
        EnsureInitialized();
        return _samplingPointId;
      }
      set
      {
        Ensure.ArgumentNotNullOrEmptyString(value, "SamplingPointId");
        _samplingPointId = value;
      }
    }

    #endregion

    /// <summary>
    /// Appends the sampling point id to the text from SurveyIdParameters.
    /// </summary>
    public override string ToString()
    {
      return base.ToString() + ", Sampling point id: {0}".FormatInvariant(SamplingPointId);
    }
  }
}
