/*
 * Reports sync progress to the UI: start and finish, upload and download sizes as long values,
 * survey counts, per-item messages with a finished flag, and download progress.
 */
namespace Nfield.Capi.Client.Core.Plugins
{
    public interface ISyncPlugin
    {
        void NotifyUiUploadSize(long size);

        void NotifyUiUploadSurveyCount(int count);

        void NotifyUiDownloadSurveyCount(int count);

        void NotifyUiUploadMessage(string item, string text, bool uploadFinished);

        void NotifyUiUploadFinished();

        void NotifyUiDownloadSize(long size);

        void NotifyUiDownloadMessage(string item, string text, bool downloadFinished);

        void NotifyUiSyncStarted();

        void NotifyUiSyncFinished();

        void NotifyDownloadProgress(long progress);
    }
}
