/*
 * Raises upload, download and slow-connection events. The two On methods take a long progress
 * value, the same type IDownloadClient passes to its Action<long> callbacks.
 */
namespace Nfield.Capi.Client.Core.Communication
{
    using System;

    public interface IProgressBar
    {
        event EventHandler<UploadFileProgressEventArgs> UploadFileProgress;

        event EventHandler<DownloadDataProgressEventArgs> DownloadDataProgress;

        event EventHandler<SlowConnectionEventArgs> SlowConnection;

        void OnDownloadDataProgress(long progress);

        void OnUploadFileProgress(long progress);
    }
}
