/*
 * Reports sync progress and status to the UI as typed messages queued through the base class. Each
 * message carries a type string. Where relevant it also carries customData, holding a number or an
 * item and text formatted in the invariant culture. Upload and download messages add a finished
 * flag. Upload byte progress comes from the session's event; download progress comes from the
 * progress bar's event or from NotifyDownloadProgress.
 */
namespace Nfield.Capi.Client.Core.Plugins
{
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    using Nfield.Capi.Client.Core.Commands;
    using Nfield.Capi.Client.Core.Communication;

    using TordeRia.DependencyInjection;
    using TordeRia.Json;
    using TordeRia.Logging;

    [Binding(typeof(ISyncPlugin))]
    internal class SyncPlugin : PluginBase, ISyncPlugin
    {
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1811:AvoidUncalledPrivateCode", Justification = "called by dependency resolver")]
        public SyncPlugin(
            ICommandCallbackResultsManager commandCallbackResultsManager,
            IJsonConverter jsonConverter, 
            IClientSessionProvider clientSessionProvider,
            IProgressBar progressBar)
            : base(commandCallbackResultsManager, jsonConverter)
        {
            // These handlers are attached to whichever session is current at construction time
            // (uploads) and to the progress bar (downloads). They are never detached, so this plugin
            // keeps reporting progress for as long as those raise events.
            var clientSession = clientSessionProvider.CurrentSession;

            clientSession.UploadFileProgress += (sender, e) => this.NotifyUiUploadDataProgress(e.BytesUploaded);
            progressBar.DownloadDataProgress += (sender, e) => this.NotifyUiDownloadDataProgress(e.BytesDownloaded);
        }

        private void NotifyUiUploadDataProgress(long progress)
        {
            // Progress is sent as text: 2048 bytes becomes customData "2048".
            this.SendToUi(new
            {
                type = "UploadProgress",
                customData = string.Format(CultureInfo.InvariantCulture, "{0}", progress)
            });
        }

        private void NotifyUiDownloadDataProgress(long progress)
        {
            this.SendToUi(new
            {
                type = "DownloadProgress",
                customData = string.Format(CultureInfo.InvariantCulture, "{0}", progress)
            });
        }

        /// <summary>
        /// Totals use their own type names, separate from the progress messages. For example,
        /// 1048576 bytes goes out as UploadSize with "1048576".
        /// </summary>
        public void NotifyUiUploadSize(long size)
        {
            this.SendToUi(new
            {
                type = "UploadSize",
                customData = string.Format(CultureInfo.InvariantCulture, "{0}", size)
            });
        }

        /// <summary>
        /// Item and text are joined by a single space, so item a.zip with text done gives "a.zip
        /// done". The uploadFinished flag travels as a separate property.
        /// </summary>
        public void NotifyUiUploadMessage(string item, string text, bool uploadFinished)
        {
            this.SendToUi(new
            {
                type = "UploadMessage",
                customData = string.Format(CultureInfo.InvariantCulture, "{0} {1}", item, text),
                uploadFinished
            });
        }

        public void NotifyUiUploadFinished()
        {
            // Carries only a type, with no customData.
            this.SendToUi(new { type = "UploadFinished" });
        }

        /// <summary>
        /// Counts are ints but are formatted the same way as sizes.
        /// </summary>
        public void NotifyUiUploadSurveyCount(int count)
        {
            this.SendToUi(new
            {
                type = "UploadSurveyCount",
                customData = string.Format(CultureInfo.InvariantCulture, "{0}", count)
            });
        }

        public void NotifyUiDownloadSurveyCount(int count)
        {
            this.SendToUi(new
            {
                type = "DownloadSurveyCount",
                customData = string.Format(CultureInfo.InvariantCulture, "{0}", count)
            });
        }

        public void NotifyUiDownloadSize(long size)
        {
            this.SendToUi(new
            {
                type = "DownloadSize",
                customData = string.Format(CultureInfo.InvariantCulture, "{0}", size)
            });
        }

        public void NotifyUiDownloadMessage(string item, string text, bool downloadFinished)
        {
            this.SendToUi(new
            {
                type = "DownloadMessage",
                customData = string.Format(CultureInfo.InvariantCulture, "{0} {1}", item, text),
                downloadFinished
            });
        }
        
        /// <summary>
        /// SyncStarted and SyncFinished carry only a type.
        /// </summary>
        public void NotifyUiSyncStarted()
        {
            this.SendToUi(new { type = "SyncStarted" });
        }

        public void NotifyUiSyncFinished()
        {
            this.SendToUi(new { type = "SyncFinished" });
        }

        /// <summary>
        /// Sends the same DownloadProgress message that the progress bar event produces.
        /// </summary>
        public void NotifyDownloadProgress(long progress)
        {
            this.NotifyUiDownloadDataProgress(progress);
        }
    }
}
