/*
 * Extends SurveyInterviewIdParameters with the address and sampling point of the interview and two
 * state flags. None of the setters validate, so these may be null or false when the input omits a
 * key. Every getter still throws until Initialize has run.
 */
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters;

internal class NavigateFromInterviewParameters : SurveyInterviewIdParameters
{
    #region Constructors

    #endregion

    #region Fields

    private bool _isSuspended;
    private string _addressId;
    private string _samplingPointId;
    private bool _dataSaved;
    #endregion

    #region Properties

    /// <summary>
    /// Null is allowed here because the setter performs no check, unlike the address parameter
    /// classes that use Ensure.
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
            _samplingPointId = value;
        }
    }

    public bool IsSuspended
    {
        get
        {
            EnsureInitialized();
            return _isSuspended;
        }
        set 
        {
            _isSuspended = value;
        }
    }

    public bool DataSaved
    {
        get
        {
            EnsureInitialized();
            return _dataSaved;
        }
        set
        {
            _dataSaved = value;
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Returns a string indicating current state of the instance
    /// </summary>
    /// <returns>Returns a string indicating current state of the instance.</returns>
    public override string ToString()
    {
        // Appends to the inherited description, so the text begins with whatever the base class
        // reports.
        return base.ToString() + ", Addr. id: {0}, Sampling point id: {1}, suspended: {2}, Data saved: {3}".FormatInvariant(
            this.AddressId, this.SamplingPointId, this.IsSuspended, this.DataSaved);
    }

    #endregion
}
