using TordeRia;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.CmdletParameters;

/// <summary>
/// The accuracy and the location data are stored unchecked; a negative accuracy or null data
/// passes.
/// </summary>
internal sealed class ShowLocationValidationScreenParameters : CmdletParametersBase
{
    #region Fields

    private bool _requiresLocationValidation;
    private int _requiredAccuracy;
    private JObject _locationData;

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets a value indicating whether this instance requires location validation.
    /// </summary>
    /// <value><c>true</c> if this instance requires location validation; otherwise, <c>false</c>.</value>
    public bool RequiresLocationValidation
    {
        get
        {
            EnsureInitialized();
            return this._requiresLocationValidation;
        }
        set
        {
            this._requiresLocationValidation = value;
        }
    }

    /// <summary>
    /// Gets or sets the required accuracy.
    /// </summary>
    /// <value>The required accuracy.</value>
    public int RequiredAccuracy
    {
        get
        {
            EnsureInitialized();
            return this._requiredAccuracy;
        }
        set
        {
            this._requiredAccuracy = value;
        }
    }

    /// <summary>
    /// Gets or sets the location data.
    /// </summary>
    /// <value>The location data.</value>
    public JObject LocationData
    {
        get
        {
            EnsureInitialized();
            return this._locationData;
        }
        set
        {
            this._locationData = value;
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Return a string indicating current state of the of the instance of ShowLocationValidationScreenParameters.
    /// </summary>
    /// <returns>A string indicating current state of the of the instance of ShowLocationValidationScreenParameters.</returns>
    public override string ToString()
    {
        // Only the validation flag is logged; the location data and the required accuracy stay out
        // of the log line.
        return "Requires validation: {0}".FormatInvariant(this.RequiresLocationValidation);
    }

    #endregion
}
