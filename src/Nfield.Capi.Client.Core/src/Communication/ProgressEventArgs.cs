using System;

namespace Nfield.Capi.Client.Core.Communication
{
    public class UploadFileProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The count is a long, so byte totals past the 2 GB int limit still fit.
        /// </summary>
        public long BytesUploaded { get; set; }
    }

    public class DownloadDataProgressEventArgs : EventArgs
    {
        public long BytesDownloaded { get; set; }
    }
}
