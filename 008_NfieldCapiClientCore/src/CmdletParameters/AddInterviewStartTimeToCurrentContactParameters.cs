/*
 * Holds the survey, sampling point and address identifiers of a contact. The base class's
 * reflection-driven Initialize fills them. Each setter rejects null through Ensure, and each
 * getter throws until Initialize has run, so the values can be read only after that call.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters;

internal sealed class AddInterviewStartTimeToCurrentContactParameters : CmdletParametersBase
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
    /// Initialize matches this by exact name against the key AddressId in the converted input, and
    /// skips unmatched keys without error, so renaming the property quietly leaves the value unset.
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
    /// Return a string indicating current state of the of the instance of AddInterviewStartTimeToCurrentContactParameters.
    /// </summary>
    /// <returns>A string indicating current state of the of the instance of AddInterviewStartTimeToCurrentContactParameters.</returns>
    public override string ToString()
    {
        // Reads through the guarded getters, so calling this before Initialize throws
        // InvalidOperationException instead of printing nulls.
        return "Addr. id: {0}, survey id: {1}, sampling point id: {2}".FormatInvariant(this.AddressId, this.SurveyId, this.SamplingPointId);
    }

    #endregion
}
