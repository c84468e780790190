using TordeRia;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.CmdletParameters;

/// <summary>
/// Wraps a whole Address rather than separate ids. The address must be set through Initialize,
/// because its setter rejects null.
/// </summary>
internal sealed class CreateResultForAddressParameters : CmdletParametersBase
{
    #region Constructors

    #endregion

    #region Fields

    private Address _address;
    private bool _isIntermediate;

    #endregion

    #region Properties

    public Address Address
    {
        get
        {
            EnsureInitialized();
            return _address;
        }
        set
        {
            // The argument name passed here is "AddressId" although the property is Address, so
            // error messages name AddressId.
            Ensure.ArgumentNotNull(value, "AddressId");
            _address = value;
        }
    }

    public bool IsIntermediate
    {
        get
        {
            EnsureInitialized();
            return _isIntermediate;
        }
        set
        {
            _isIntermediate = value;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Return a string indicating current state of the of the instance of CreateResultForAddressParameters.
    /// </summary>
    /// <returns>A string indicating current state of the of the instance of CreateResultForAddressParameters.</returns>
    public override string ToString()
    {
        // The log reads all three ids from the Address, so it throws if no address was supplied.
        return "Survey id: {0}, Sampling point id: {1}, Addr. id: {2}, intermediate: {3}".FormatInvariant(
            this.Address.SurveyId, this.Address.SamplingPointId, this.Address.AddressId, this.IsIntermediate);
    }

    #endregion
}
