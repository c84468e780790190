/*
 * Holds a folder path to list; the setter runs Ensure.ArgumentNotNullOrEmptyString.
 */
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class ListFolderParameters : CmdletParametersBase
    {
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

        /// <summary>
        /// Reads _path directly, skipping EnsureInitialized, and logs nothing when LogHelper says
        /// the path cannot be shortened.
        /// </summary>
        public override string ToString()
        {
            if (!LogHelper.CanPathBeShortened(_path))
            {
                return string.Empty;
            }

            return "Path: " + LogHelper.ShortenPath(_path);
        }
    }
}
