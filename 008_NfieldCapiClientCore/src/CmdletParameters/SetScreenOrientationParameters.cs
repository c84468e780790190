using TordeRia;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.CmdletParameters;

/// <summary>
/// Both values are stored unchecked, so any value the converter supplies is accepted.
/// </summary>
internal sealed class SetScreenOrientationParameters : CmdletParametersBase
{
    #region Constructors

    #endregion

    #region Fields

    private bool _immediate;
    private InterviewOrientation _orientation;

    #endregion

    #region Properties

    public InterviewOrientation Orientation
    {
        get
        {
            EnsureInitialized();
            return _orientation;
        }
        set
        {
            _orientation = value;
        }
    }

    public bool Immediate
    {
        get
        {
            EnsureInitialized();
            return _immediate;
        }
        set
        {
            _immediate = value;
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Return a string indicating current state of the of the instance of SetScreenOrientationParameters.
    /// </summary>
    /// <returns>A string indicating current state of the of the instance of SetScreenOrientationParameters.</returns>
    public override string ToString()
    {
        return "Orientation: {0}, set immediately: {1}".FormatInvariant(this.Orientation, this.Immediate);
    }

    #endregion
}
