/*
 * Wraps one ThemeInfo as a parameter, guarding the setter against null.
 */
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
  internal sealed class SyncThemeParameters : CmdletParametersBase
  {
    private ThemeInfo _themeInfo;

    #region Browsable properties

    public ThemeInfo ThemeInfo
    {
      get
      {
        EnsureInitialized();
        return _themeInfo;
      }
      set
      {
        Ensure.ArgumentNotNull(value, "ThemeInfo");
        _themeInfo = value;
      }
    }
    #endregion

    /// <summary>
    /// ToString reads ThemeId and FileSize, so a ThemeInfo must be set first.
    /// </summary>
    public override string ToString()
    {
      return "Theme id: {0}, file size {1}".FormatInvariant(ThemeInfo.ThemeId, ThemeInfo.FileSize);
    }
  }
}
