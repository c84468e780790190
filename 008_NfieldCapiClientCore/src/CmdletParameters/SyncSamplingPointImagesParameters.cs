/*
 * Adds a sequence of sampling points to the survey id parameters for an image sync.
 */
using System.Collections.Generic;
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
  /// <summary>
  /// No ToString override is given, so the inherited survey id text is used.
  /// </summary>
  internal sealed class SyncSamplingPointImagesParameters : SurveyIdParameters
  {
    private IEnumerable<SamplingPoint> _samplingPoints;

    #region Browsable properties

    public IEnumerable<SamplingPoint> SamplingPoints
    {
      get
      {
        EnsureInitialized();
        return _samplingPoints;
      }
      set
      {
        Ensure.ArgumentNotNull(value, "SamplingPoints");
        _samplingPoints = value;
      }
    }
    #endregion
  }
}
