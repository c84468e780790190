/*
 * Adds a local media file path to the survey id; the setter runs
 * Ensure.ArgumentNotNullOrEmptyString.
 */
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class GetLocalMediaParameters : SurveyIdParameters
    {
        #region Fields

        private string _path;

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the path of the local media file.
        /// </summary>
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
        /// Reads _path directly, skipping EnsureInitialized, and replaces the inherited text, so
        /// the survey id is not logged. It returns an empty string when LogHelper says the path
        /// cannot be shortened.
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
