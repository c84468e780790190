using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters;

/// <summary>
/// Requires a non-empty path and has no ToString override.
/// </summary>
internal sealed class ListFolderParameters : CmdletParametersBase
{
    #region Constructors

    #endregion

    #region Fields

    private string _path;
    #endregion

    #region Properties

    public string Path
    {
        get
        {
            EnsureInitialized();
            return _path;
        }
        set
        {
            Ensure.ArgumentNotNullOrEmptyString(value, "Path");
            _path = value;
        }
    }
    #endregion

    #region Methods
    #endregion
}
