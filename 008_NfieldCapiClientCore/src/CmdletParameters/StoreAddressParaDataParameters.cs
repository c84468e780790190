/*
 * Carries survey, sampling point and address ids for storing address paradata.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
  /// <summary>
  /// Each getter calls EnsureInitialized before returning its field, but the setters do not, so
  /// values can be assigned at any time.
  /// </summary>
  internal class StoreAddressParaDataParameters : CmdletParametersBase
  {
    private string _addressId;
    private string _samplingPointId;
    private string _surveyId;

    #region Browsable properties

    public string AddressId
    {
      get
      {
        EnsureInitialized();
        return _addressId;
      }
      // AddressId is stored without a check and may be null.
      set { _addressId = value; }
    }

    public string SamplingPointId
    {
      get
      {
        EnsureInitialized();
        return _samplingPointId;
      }
      // Ensure.ArgumentNotNull guards this setter, not the NotNullOrEmptyString check that
      // SurveyIdParameters uses.
      set
      {
        Ensure.ArgumentNotNull(value, "SamplingPointId");
        _samplingPointId = value;
      }
    }

    public string SurveyId
    {
      get
      {
        EnsureInitialized();
        return _surveyId;
      }
      set
      {
        Ensure.ArgumentNotNull(value, "SurveyId");
        _surveyId = value;
      }
    }

    #endregion

    /// <summary>
    /// ToString reads through the getters, so EnsureInitialized also runs here.
    /// </summary>
    public override string ToString()
    {
      return "Survey id: {0}, Sampling point id: {1}, Address id: {2}".FormatInvariant(SurveyId, SamplingPointId,
                                                                                       AddressId);
    }
  }
}
