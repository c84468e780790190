/*
 * Holds the survey, sampling point and address identifiers that locate one address. Each is
 * checked only against null, and each can be read only after the base class's Initialize has run.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters;

internal sealed class GetAddressParaDataParameters : CmdletParametersBase
{
    #region Constructors
    #endregion

    #region Fields

    private string _addressId;
    private string _samplingPointId;
    private string _surveyId;
    #endregion

    #region Properties

    /// <summary>
    /// Empty strings pass the null check, so an empty id reaches callers unchanged.
    /// </summary>
    public string AddressId
    {
        get
        {
            EnsureInitialized();
            return _addressId;
        }
        set
        {
            Ensure.ArgumentNotNull(value, "AddressId");
            _addressId = value;
        }
    }

    public string SamplingPointId
    {
        get
        {
            EnsureInitialized();
            return _samplingPointId;
        }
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

    #region Methods

    /// <summary>
    /// Return a string indicating current state of the of the instance of GetAddressParaDataParameters.
    /// </summary>
    /// <returns>A string indicating current state of the of the instance of GetAddressParaDataParameters.</returns>
    public override string ToString()
    {
        // Lists the ids from broadest to narrowest, survey first, and throws
        // InvalidOperationException if called before Initialize, because it reads through the
        // guarded getters.
        return "Survey id: {0}, sampling point id: {1}, addr. id: {2}".FormatInvariant(
            this.SurveyId, this.SamplingPointId, this.AddressId);
    }
    #endregion
}
