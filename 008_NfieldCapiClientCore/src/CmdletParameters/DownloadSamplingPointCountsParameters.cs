/*
 * Extends SurveyIdParameters with a sampling point id that must be neither null nor empty, and
 * adds that id to the inherited log text.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters;

internal sealed class DownloadSamplingPointCountsParameters : SurveyIdParameters
{
    #region Constructors
    #endregion

    #region Fields

    private string _samplingPointId;
    #endregion

    #region Properties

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

    public override string ToString()
    {
        // Starts with the inherited text and then appends ", Sampling point id: " followed by the
        // id.
        return base.ToString() + ", Sampling point id: {0}".FormatInvariant(this.SamplingPointId);
    }

    #endregion

    #region Methods
    #endregion

}
