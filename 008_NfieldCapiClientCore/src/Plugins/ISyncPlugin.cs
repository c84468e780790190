/*
 * Contract for reporting sync progress to the UI: start and finish signals, upload and download
 * sizes as long values, per-item messages carrying a finished flag, and download progress.
 */
namespace Nfield.Capi.Client.Core.Plugins
{
    public interface ISyncPlugin
    {
        void NotifyUiUploadSize(long size);

        void NotifyUiUploadMessage(string item, string text, bool uploadFinished);

        void NotifyUiUploadFinished();

        void NotifyUiDownloadSize(long size);

        void NotifyUiDownloadMessage(string item, string text, bool downloadFinished);

        void NotifyUiSyncStarted();

        void NotifyUiSyncFinished();

        void NotifyDownloadProgress(long progress);
    }
}
