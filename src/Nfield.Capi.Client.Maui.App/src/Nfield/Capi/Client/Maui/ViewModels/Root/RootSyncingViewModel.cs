/*
 * Tracks the progress of a sync and exposes it as bindable text, a 0–1 percentage, a text colour
 * and a slow-connection flag. The constructor registers the instance as the current sync plugin
 * and subscribes to byte-progress events from the client session and the progress bar. The
 * percentage moves in phases: upload rises towards a 0.48 cap and is set to 0.5 when upload
 * finishes. Download builds on 0.5, jumps to 0.7 at the survey stage, is capped at 0.98 and
 * becomes 1 when the sync finishes. The totals and counts should be reported before any byte
 * progress arrives, since both update formulas divide by them.
 */
using System;
using TordeRia;
using Microsoft.Maui.Graphics;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Maui.App.Resources;
using Serilog;

namespace Nfield.Capi.Client.Maui.ViewModels.Root;

public class RootSyncingViewModel : BaseViewModel, ISyncPlugin
{
    private string _syncingProgressText;
    private string _syncingAmountText;
    private float _syncingProgressPercent;
    private Color _syncingProgressTextColor;
    internal bool _slowConnection;
    private int _surveysUploaded;
    private int _surveysDownloaded;
    private bool _logUploaded;
    private bool _databaseUploaded;
    /// <summary>
    /// Byte totals and running counts. The running counts are capped at their totals by
    /// IncreaseWithMax, and the totals are the divisors in UpdateUploadProgress and
    /// UpdateDownloadProgress.
    /// </summary>
    internal long UploadSize;
    internal long DownloadSize;
    internal long UploadedSize;
    internal long DownloadedSize;
    internal int SurveysToUpload;
    internal int SurveysToDownload;
    internal const float StartUploadPercentageSync = 0f;
    /// <summary>
    /// Start of the download phase. NotifyUiUploadFinished sets the percentage to this same 0.5,
    /// just above the 0.48 upload cap.
    /// </summary>
    internal const float _startDownloadPercentageSync = 0.5f;
    internal const float _startDownloadSurveysPercentageSync = 0.7f;
    /// <summary>
    /// These prefixes are joined to the item name to form the IncreaseProgress keys, for example
    /// "upload" + "survey" gives "uploadsurvey".
    /// </summary>
    private const string _upload = "upload";
    private const string _download = "download";
        
    public RootSyncingViewModel(
        ILogger logger,
        IClientSessionProvider clientSessionProvider,
        IProgressBar progressBar,
        ISyncPluginProvider syncPluginProvider)
    {
        Ensure.ArgumentNotNull(logger, nameof(logger));
        Ensure.ArgumentNotNull(clientSessionProvider, nameof(clientSessionProvider));
        Ensure.ArgumentNotNull(progressBar, nameof(progressBar));
            
        syncPluginProvider.CurrentSyncPlugin = this;
        LoadingText = StringResources.root_sync_loading;
        _syncingProgressTextColor = Color.FromRgb(0, 0, 0);

        logger.Debug("RootSyncingViewModel created");

        var cs = clientSessionProvider.CurrentSession;
        // Upload bytes from the session and from the progress bar both feed the same UploadedSize
        // counter.
        cs.UploadFileProgress += (sender, e) => NotifyUploadProgress(e.BytesUploaded);
            
        progressBar.UploadFileProgress += (sender, e) => NotifyUploadProgress(e.BytesUploaded);
        progressBar.DownloadDataProgress += (sender, e) => NotifyDownloadProgress(e.BytesDownloaded);
        progressBar.SlowConnection += (sender, e) => NotifySlowConnection(e.SlowConnection);

        // The counts start at 1 so the per-survey term has a non-zero divisor until the real
        // counts are reported.
        SurveysToDownload = SurveysToUpload = 1;
        _surveysDownloaded = _surveysUploaded = 0;
    }

    public string SyncingProgressText
    {
        get => _syncingProgressText;
        set
        {
            _syncingProgressText = value;
            OnPropertyChanged(nameof(SyncingProgressText));
        }
    }

    public string SyncingAmountText
    {
        get => _syncingAmountText;
        set
        {
            _syncingAmountText = value;
            OnPropertyChanged(nameof(SyncingAmountText));
        }
    }

    public float SyncingProgressPercent
    {
        get => _syncingProgressPercent;

        set
        {
            _syncingProgressPercent = value;
            OnPropertyChanged(nameof(SyncingProgressPercent));
        }
    }

    public Color SyncingProgressTextColor
    {
        get => _syncingProgressTextColor;
        set
        {
            _syncingProgressTextColor = value;
            OnPropertyChanged(nameof(SyncingProgressTextColor));
        }
    }

    public bool SlowConnection
    {
        get => _slowConnection;
        set
        {
            _slowConnection = value;
            OnPropertyChanged(nameof(SlowConnection));
        }
    }

    public ISyncPlugin CurrentSyncPlugin => this;

    private void IncreaseProgress(string item)
    {
        // A key that matches none of these cases leaves the progress unchanged. "downloadsurveys"
        // sets 0.7 directly instead of going through the formula.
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
        }
    }
        
    /// <summary>
    /// Weights are 0.15 for surveys, 0.25 for bytes, and 0.05 each for the log and the database.
    /// For example, 2 of 4 surveys, 50 of 100 bytes and the log done gives 0.075 + 0.125 + 0.05 =
    /// 0.25. The maximum sum is 0.5, cut to 0.48.
    /// </summary>
    private void UpdateUploadProgress() => SyncingProgressPercent = IncreaseWithMax(StartUploadPercentageSync,
        (_surveysUploaded * 0.15f) / SurveysToUpload + 
        (UploadedSize * 0.25f) / UploadSize + 
        (_logUploaded ? 0.05f : 0) + 
        (_databaseUploaded ? 0.05f : 0),
        0.48f);

    /// <summary>
    /// The value is 0.5 plus 0.2 for surveys plus 0.3 for bytes, capped at 0.98. For example, 1 of
    /// 2 surveys and 30 of 100 bytes gives 0.5 + 0.1 + 0.09 = 0.69.
    /// </summary>
    private void UpdateDownloadProgress() => SyncingProgressPercent = IncreaseWithMax(_startDownloadPercentageSync,
        (_surveysDownloaded * 0.2f) / SurveysToDownload + 
        (DownloadedSize * 0.3f) / DownloadSize,
        0.98f);

    /// <summary>
    /// 1023 gives "1023 B", 1536 gives "1.50 KB" and 1048576 gives "1.00 MB". The decimal separator
    /// follows the current culture.
    /// </summary>
    internal static string GetSizeText(long size)
    {
        const double kilobyte = 1024d;
        const double megabyte = kilobyte * kilobyte;

        if (size < kilobyte)
        {
            return $"{size} B";
        }

        return size < megabyte ? $"{size / kilobyte:F2} KB" : $"{size / megabyte:F2} MB";
    }

    public void NotifyUiUploadSize(long size)
    {
        UploadSize = size;
        SyncingAmountText = StringResources.root_syncing_uploading + " " + GetSizeText(size);
    }
    /// <summary>
    /// A zero or negative count is stored as 1, which keeps the survey-count divisor non-zero.
    /// </summary>
    public void NotifyUiUploadSurveyCount(int count) => SurveysToUpload = Math.Max(1, count);
    public void NotifyUiDownloadSurveyCount(int count) => SurveysToDownload = Math.Max(1, count);

    public void NotifyUiUploadMessage(string item, string text, bool uploadFinished)
    {
        IncreaseProgress(_upload + item);
        var finished = uploadFinished
            ? StringResources.root_syncing_uploaded
            : StringResources.root_syncing_uploading;
        // A null text is written as empty.
        SyncingProgressText = $"{finished} {item}. {text ?? string.Empty}";
    }

    public void NotifyUiUploadFinished()
    {
        SyncingProgressPercent = 0.5f;
        SyncingProgressText = StringResources.root_syncing_upload + " " + StringResources.root_syncing_finished + ".";
        SyncingAmountText = $" {StringResources.root_syncing_uploading} {GetSizeText(UploadedSize)} {StringResources.root_syncing_of} {GetSizeText(UploadSize)}";
    }

    public void NotifyUiDownloadSize(long size)
    {
        DownloadSize = size;
        SyncingProgressText = $" {StringResources.root_syncing_download} {StringResources.root_syncing_size} {GetSizeText(size)}";
        SyncingAmountText = $"{StringResources.root_syncing_upload} {StringResources.root_syncing_finished}. {StringResources.root_syncing_downloading} {GetSizeText(size)}";
    }

    public void NotifyUiDownloadMessage(string item, string text, bool downloadFinished)
    {
        IncreaseProgress(_download + item);
        var finished = downloadFinished
            ? StringResources.root_syncing_downloaded
            : StringResources.root_syncing_downloading;
        SyncingProgressText = $"{finished} {item}. {text}";
    }

    public void NotifyUiSyncStarted()
    {
        SyncingProgressPercent = StartUploadPercentageSync;
        SyncingProgressText = StringResources.root_syncing_sync + " " + StringResources.root_syncing_started + ".";
    }

    public void NotifyUiSyncFinished()
    {
        // The amount text shows the full download size as both the done and the total values.
        SyncingProgressPercent = 1;
        SyncingAmountText = $"{StringResources.root_syncing_downloading} {GetSizeText(DownloadSize)} {StringResources.root_syncing_of} {GetSizeText(DownloadSize)}";
        SyncingProgressText = StringResources.root_syncing_sync + " " + StringResources.root_syncing_finished + ".";
    }

    public void NotifyDownloadProgress(long progress)
    {
        // Each progress value is a delta added to the running count, capped at the total. For
        // example, with a total of 100 and 90 done, a delta of 20 leaves 100.
        DownloadedSize = IncreaseWithMax(DownloadedSize, progress, DownloadSize);
        SyncingAmountText = $" {StringResources.root_syncing_downloading} {GetSizeText(DownloadedSize)} {StringResources.root_syncing_of} {GetSizeText(DownloadSize)}";
        UpdateDownloadProgress();
    }

    public void NotifyUploadProgress(long progress)
    {
        UploadedSize = IncreaseWithMax(UploadedSize, progress, UploadSize);
        SyncingAmountText = $" {StringResources.root_syncing_uploading} {GetSizeText(UploadedSize)} {StringResources.root_syncing_of} {GetSizeText(UploadSize)}";
        UpdateUploadProgress();
    }
        
    public void NotifySlowConnection(bool isSlow) => SlowConnection = isSlow;

    private static long IncreaseWithMax(long toBeIncreased, long amount, long max) => Math.Min(toBeIncreased + amount, max);
    /// <summary>
    /// With a float phase start this returns the start plus the computed share, but never more than
    /// the phase cap.
    /// </summary>
    private static float IncreaseWithMax(float toBeIncreased, float amount, float max) => Math.Min(toBeIncreased + amount, max);
}
