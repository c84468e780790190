using Nfield.Capi.Client.Core.Communication;

namespace Nfield.Capi.Client;

/// <summary>
/// Relays the byte counts of running uploads and downloads to whoever listens (the syncing page's
/// view model). One instance is bound for the whole app, so the cmdlets and the page meet here.
/// </summary>
public class ProgressBar : IProgressBar
{
    public event EventHandler<UploadFileProgressEventArgs> UploadFileProgress;

    public event EventHandler<DownloadDataProgressEventArgs> DownloadDataProgress;

    public event EventHandler<SlowConnectionEventArgs> SlowConnection;

    public void OnDownloadDataProgress(long progress)
    {
        DownloadDataProgress?.Invoke(this, new DownloadDataProgressEventArgs { BytesDownloaded = progress });
    }

    public void OnUploadFileProgress(long progress)
    {
        UploadFileProgress?.Invoke(this, new UploadFileProgressEventArgs { BytesUploaded = progress });
    }
}
