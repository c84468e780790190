/*
 * Translates sync-service callbacks into a progress fraction and status texts that the syncing
 * page binds to. The constructor registers this instance as the current sync plugin and subscribes
 * to byte-level upload and download events. Upload progress moves through the range 0 to 0.48.
 * Upload completion pins it at 0.5, download progress runs from 0.5 up to 0.98, and sync
 * completion sets it to 1. Totals and counts should be reported through NotifyUiUploadSize,
 * NotifyUiDownloadSize and the count methods before progress events arrive, because every fraction
 * is computed against them.
 */
using System;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Forms.Resources;
using TordeRia;
using Serilog;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.ViewModels.Root
{
    /// <summary>
    /// The ViewModel of RootSyncingPage, which uses the SyncService.
    /// </summary>
    public class RootSyncingViewModel : BaseViewModel, ISyncPlugin
    {
        #region Fields

        private string _syncingProgressText;
        private string _syncingAmountText;

        private float _syncingProgressPercent;

        private Color _syncingProgressTextColor;

        //Amounts
        internal long UploadSize;
        /// <summary>
        /// DownloadSize is the total set by NotifyUiDownloadSize. UploadedSize and DownloadedSize
        /// grow with each progress event and are capped at their totals.
        /// </summary>
        internal long DownloadSize;
        internal long UploadedSize;
        internal long DownloadedSize;
        /// <summary>
        /// Used as divisors in the progress formulas. They start at 1 and are clamped to at least
        /// 1, so those divisions never divide by zero.
        /// </summary>
        internal int SurveysToUpload;
        internal int SurveysToDownload;
        private int _surveysUploaded;
        private int _surveysDownloaded;

        //Preparing progress
        private bool _logUploaded;
        /// <summary>
        /// Once set, each of these flags adds a fixed 0.05 to upload progress.
        /// </summary>
        private bool _databaseUploaded;

        //Configs
        internal const float StartUploadPercentageSync = .00f;

        /// <summary>
        /// Download progress is measured from 0.5; reporting "downloadsurveys" jumps the bar to
        /// 0.7.
        /// </summary>
        internal const float _startDownloadPercentageSync = .50f;
        internal const float _startDownloadSurveysPercentageSync = .70f;

        //Service enums
        private const string _upload = "upload";

        /// <summary>
        /// Prepended to item names to form the keys matched in IncreaseProgress, for example
        /// "upload" + "survey" gives "uploadsurvey".
        /// </summary>
        private const string _download = "download";

        #endregion Fields

        #region Constructor

        public RootSyncingViewModel(ILogger logger, IClientSessionProvider clientSessionProvider, IProgressBar progressBar, ISyncPluginProvider syncPluginProvider)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(clientSessionProvider, nameof(clientSessionProvider));
            Ensure.ArgumentNotNull(progressBar, nameof(progressBar));

            // Registers this instance so the sync service reports progress through it.
            syncPluginProvider.CurrentSyncPlugin = this;
            LoadingText = StringResources.root_sync_loading;
            _syncingProgressTextColor = Color.Black;
            logger.Debug("RootSyncingViewModel created");
            // The session and the progress bar both feed NotifyUploadProgress, so their byte
            // counts add into the same UploadedSize.
            clientSessionProvider.CurrentSession.UploadFileProgress += (sender, e) => NotifyUploadProgress(e.BytesUploaded);
            progressBar.UploadFileProgress += (sender, e) => NotifyUploadProgress(e.BytesUploaded);
            progressBar.DownloadDataProgress += (sender, e) => NotifyDownloadProgress(e.BytesDownloaded);
            // Start at 1 so no formula divides by zero before the real counts arrive.
            SurveysToUpload = SurveysToDownload = 1;
            _surveysUploaded = _surveysDownloaded = 0;
        }

        #endregion Constructor

        #region Properties

        public string SyncingProgressText
        {
            get { return _syncingProgressText; }
            set
            {
                _syncingProgressText = value;
                OnPropertyChanged("SyncingProgressText");
            }
        }

        public string SyncingAmountText
        {
            get { return _syncingAmountText; }
            set
            {
                _syncingAmountText = value;
                OnPropertyChanged("SyncingAmountText");
            }
        }

        public float SyncingProgressPercent
        {
            get { return _syncingProgressPercent; }
            set
            {
                _syncingProgressPercent = value;
                OnPropertyChanged("SyncingProgressPercent");
            }
        }

        public Color SyncingProgressTextColor
        {
            get { return _syncingProgressTextColor; }
            set
            {
                _syncingProgressTextColor = value;
                OnPropertyChanged("SyncingProgressTextColor");
            }
        }

        public ISyncPlugin CurrentSyncPlugin => this;

        #endregion Properties

        #region Methods

        private void IncreaseProgress(string item)
        {
            // Keys are direction plus item; unknown keys change nothing. "downloadsurveys" sets a
            // fixed 0.7 instead of recomputing.
            switch (item)
            {
                case "uploadlog files":
                    _logUploaded = true;
                    UpdateUploadProgress();
                    break;

                case "uploaddatabase":
                    _databaseUploaded = true;
                    UpdateUploadProgress();
                    break;

                case "uploadsurvey":
                    _surveysUploaded++;
                    UpdateUploadProgress();
                    break;

                case "downloadsurveys":
                    SyncingProgressPercent = _startDownloadSurveysPercentageSync;
                    break;

                case "downloadsurvey":
                    _surveysDownloaded++;
                    UpdateDownloadProgress();
                    break;

                default:
                    break;
            }
        }

        private void UpdateUploadProgress()
        {
            // Weights: surveys 0.15, bytes 0.25, log 0.05, database 0.05, capped at 0.48. Example:
            // 2 of 4 surveys gives 0.075, 512 of 1024 bytes gives 0.125, and the log adds 0.05,
            // for 0.25 in total.
            SyncingProgressPercent =
                IncreaseWithMax(StartUploadPercentageSync,
                                _surveysUploaded * .15f / SurveysToUpload
                                    + UploadedSize * .25f / UploadSize
                                    + (_logUploaded ? .05f : 0f)
                                    + (_databaseUploaded ? .05f : 0f), .48f);
        }

        private void UpdateDownloadProgress()
        {
            // Weights: surveys 0.20 and bytes 0.30 on top of 0.5, capped at 0.98. Example: 1 of 2
            // surveys gives 0.10 and 300 of 1000 bytes gives 0.09, so the bar shows 0.69.
            SyncingProgressPercent =
                IncreaseWithMax(_startDownloadPercentageSync,
                                _surveysDownloaded * .20f / SurveysToDownload
                                    + DownloadedSize * .30f / DownloadSize, .98f);
        }

        internal static string GetSizeText(long size)
        {
            // Binary units. For example, 1023 gives "1023 B", 1536 gives "1.50 KB", and 2097152
            // gives "2.00 MB"; F2 formatting follows the current culture.
            const double kb = 1024.0;
            const double mb = 1024 * 1024.0;
            if (size < kb)
            {
                return $"{size} B";
            }
            if (size < mb)
            {
                return $"{size / kb:F2} KB";
            }
            return $"{size / mb:F2} MB";
        }

        public void NotifyUiUploadSize(long size)
        {
            UploadSize = size;
            SyncingAmountText = StringResources.root_syncing_uploading + " " + GetSizeText(size);
        }

        public void NotifyUiUploadSurveyCount(int count)
        {
            // A count of zero or less is stored as 1.
            SurveysToUpload = Math.Max(1, count);
        }

        public void NotifyUiDownloadSurveyCount(int count)
        {
            SurveysToDownload = Math.Max(1, count);
        }

        public void NotifyUiUploadMessage(string item, string text, bool uploadFinished)
        {
            // The item name serves both as the progress key suffix and as part of the visible
            // text; a null text is shown as empty.
            IncreaseProgress(_upload + item);
            string action = uploadFinished ? StringResources.root_syncing_uploaded : StringResources.root_syncing_uploading;
            SyncingProgressText = action + " " + item + ". " + (text ?? string.Empty);
        }

        public void NotifyUiUploadFinished()
        {
            // Fixed at 0.5 whatever the computed upload fraction was, which marks the start of the
            // download range.
            SyncingProgressPercent = 0.5f;
            SyncingProgressText = StringResources.root_syncing_upload + " " + StringResources.root_syncing_finished + ".";
            SyncingAmountText = " " + StringResources.root_syncing_uploading + " " + GetSizeText(UploadedSize)
                                                + " " + StringResources.root_syncing_of + " " + GetSizeText(UploadSize);
        }

        public void NotifyUiDownloadSize(long size)
        {
            DownloadSize = size;
            SyncingProgressText = " " + StringResources.root_syncing_download + " " + StringResources.root_syncing_size + " " + GetSizeText(size);
            SyncingAmountText = StringResources.root_syncing_upload + " " + StringResources.root_syncing_finished + ". "
                                + StringResources.root_syncing_downloading + " " + GetSizeText(size);
        }

        public void NotifyUiDownloadMessage(string item, string text, bool downloadFinished)
        {
            IncreaseProgress(_download + item);
            string action = downloadFinished ? StringResources.root_syncing_downloaded : StringResources.root_syncing_downloading;
            // In C#, concatenating a null text yields an empty string, so a null text simply
            // leaves the sentence without a tail.
            SyncingProgressText = action + " " + item + ". " + text;
        }

        public void NotifyUiSyncStarted()
        {
            SyncingProgressPercent = StartUploadPercentageSync;
            SyncingProgressText = StringResources.root_syncing_sync + " " + StringResources.root_syncing_started + ".";
        }

        public void NotifyUiSyncFinished()
        {
            // Progress completes at 1, and the amount text shows the download total as both the
            // done and the total values.
            SyncingProgressPercent = 1;
            SyncingAmountText = StringResources.root_syncing_downloading + " " + GetSizeText(DownloadSize)
                                + " " + StringResources.root_syncing_of + " " + GetSizeText(DownloadSize);
            SyncingProgressText = StringResources.root_syncing_sync + " " + StringResources.root_syncing_finished + ".";
        }

        public void NotifyDownloadProgress(long progress)
        {
            // Each event value is added as an increment and capped at the total. Example: with a
            // total of 1000 and 700 already counted, an event of 400 brings DownloadedSize to
            // 1000.
            DownloadedSize = IncreaseWithMax(DownloadedSize, progress, DownloadSize);
            SyncingAmountText = " " + StringResources.root_syncing_downloading + " " + GetSizeText(DownloadedSize)
                                + " " + StringResources.root_syncing_of + " " + GetSizeText(DownloadSize);
            UpdateDownloadProgress();
        }

        public void NotifyUploadProgress(long progress)
        {
            // Same accumulation for uploads, capped at UploadSize as reported by
            // NotifyUiUploadSize.
            UploadedSize = IncreaseWithMax(UploadedSize, progress, UploadSize);
            SyncingAmountText = " " + StringResources.root_syncing_uploading + " " + GetSizeText(UploadedSize)
                                + " " + StringResources.root_syncing_of + " " + GetSizeText(UploadSize);
            UpdateUploadProgress();
        }

        /// <summary>
        /// Adds and caps; the long overload is used for byte counters.
        /// </summary>
        private static long IncreaseWithMax(long toBeIncreased, long amount, long max)
        {
            return Math.Min(toBeIncreased + amount, max);
        }

        /// <summary>
        /// The float overload caps the progress fraction.
        /// </summary>
        private static float IncreaseWithMax(float toBeIncreased, float amount, float max)
        {
            return Math.Min(toBeIncreased + amount, max);
        }

        #endregion Methods
    }
};
