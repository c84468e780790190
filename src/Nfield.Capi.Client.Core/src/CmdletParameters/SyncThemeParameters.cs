/*
 * Wraps the ThemeInfo of the theme being synced; the setter runs Ensure.ArgumentNotNull and the
 * getter calls EnsureInitialized first.
 */
using Nfield.Capi.Client.Core.ClientData;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class SyncThemeParameters : CmdletParametersBase
    {
        #region Fields

        private ThemeInfo _themeInfo;

        #endregion

        #region Properties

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

        #region Overrides of CmdletParametersBase
        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return string.Format("Theme id: {0}, File size {1}",
                ThemeInfo.ThemeId,
                ThemeInfo.FileSize);
        }
        #endregion
    }
}
