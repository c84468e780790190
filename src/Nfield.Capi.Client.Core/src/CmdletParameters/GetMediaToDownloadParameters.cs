using System.Collections.Generic;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    /// <summary>
    /// Parameters for comparing local media against the media on the server. This type adds no
    /// ToString, so it logs only the survey id.
    /// </summary>
    internal sealed class GetMediaToDownloadParameters : SurveyIdParameters
    {
        #region Fields

        /// <summary>
        ///     The path of the media on the local file system.
        /// </summary>
        private IEnumerable<string> _localMedia;

        /// <summary>
        ///     The media on the server.
        /// </summary>
        private IEnumerable<FileWithHash> _mediaOnServer;

        private string _filePath;

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the path of the media on the local file system.
        /// </summary>
        public IEnumerable<string> LocalMedia
        {
            get
            {
                EnsureInitialized();
                return _localMedia;
            }
            set
            {
                Ensure.ArgumentNotNull(value, "LocalMedia");
                _localMedia = value;
            }
        }

        /// <summary>
        ///     Gets or sets the media on the server.
        /// </summary>
        public IEnumerable<FileWithHash> MediaOnServer
        {
            get
            {
                EnsureInitialized();
                return _mediaOnServer;
            }
            set
            {
                Ensure.ArgumentNotNull(value, "MediaOnServer");
                _mediaOnServer = value;
            }
        }

        public string LocalFilePath
        {
            get
            {
                EnsureInitialized();
                return _filePath;
            }
            set
            {
                // Null and empty are both refused. The property is named LocalFilePath, while the
                // field behind it is _filePath.
                Ensure.ArgumentNotNullOrEmptyString(value, "LocalFilePath");
                _filePath = value;
            }
        }

        #endregion
    }
}
