using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Media;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Utilities;

/// <summary>
/// The platform services the core asks for: Android's log, the app's assets, the media player
/// activity, the camera, dialogs and quitting. Media activities are started through the bound
/// IActivityStarter; their results come back to MauiMainActivity under these request codes.
/// </summary>
public class EnvironmentFuncs : IEnvironmentFuncs, Nfield.Capi.Client.Core.UI.IWebViewCacheCleaner
{
    /// <summary>
    /// The request codes MauiMainActivity.OnActivityResult tells apart.
    /// </summary>
    internal const int RequestGalleryCode = 1;
    internal const int RequestCameraRecordCode = 2;

    private const string ResourcesFolder = "Resources";
    private const string WebViewCacheFolder = "WebView";

    public Func<string, string, int> LogMethodVerbose => Android.Util.Log.Verbose;
    public Func<string, string, int> LogMethodDebug => Android.Util.Log.Debug;
    public Func<string, string, int> LogMethodInfo => Android.Util.Log.Info;
    public Func<string, string, int> LogMethodWarn => Android.Util.Log.Warn;
    public Func<string, string, int> LogMethodError => Android.Util.Log.Error;
    public Func<string, string, int> LogMethodWtf => Android.Util.Log.Wtf;

    public Type MediaPlayerActivityType => typeof(MediaPlayerActivity);

    public void InitPath(string path)
    {
        Directory.CreateDirectory(path);
    }

    public string Encode(string path) => Uri.EscapeDataString(path ?? string.Empty);

    public string GetUriForFile(string path) => new Uri(Path.GetFullPath(path)).AbsoluteUri;

    public bool ItIsResultOk(int result) => result == (int)Android.App.Result.Ok;

    public void OpenLocationSettings() => AppInfo.ShowSettingsUI();

    /// <summary>
    /// Android's screen orientations share the values of AllowedRequestedOrientations.
    /// </summary>
    public void SetRequestedOrientation(AllowedRequestedOrientations orientation)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (MauiMainApplication.CurrentActivity != null)
            {
                MauiMainApplication.CurrentActivity.RequestedOrientation = (Android.Content.PM.ScreenOrientation)(int)orientation;
            }
        });
    }

    public void OpenPdf(string path) => OpenFile(path);

    public void OpenImage(string path) => OpenFile(path);

    private static void OpenFile(string path)
    {
        MainThread.BeginInvokeOnMainThread(async () => await Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(path) }).ConfigureAwait(false));
    }

    /// <summary>
    /// Plays the comma-separated files of the question from the survey's image folder.
    /// </summary>
    public void OpenMediaPlayer(MediaCommandParameter mediaInfo, string baseMediaPath)
    {
        var extras = new Dictionary<string, object>
        {
            { "MediaMode", (int)MediaMode.Playback },
            { "android.intent.extra.playlist", GetPlaylist(mediaInfo, baseMediaPath) }
        };
        StartActivity(extras);
    }

    /// <summary>
    /// Plays the files while recording the interviewee; the recording is written to
    /// captureMediaPath.
    /// </summary>
    public void OpenVideoWithRecorder(MediaCommandParameter mediaInfo, string baseMediaPath, string captureMediaPath)
    {
        var extras = new Dictionary<string, object>
        {
            { "MediaMode", (int)MediaMode.PlaybackRecord },
            { "android.intent.extra.playlist", GetPlaylist(mediaInfo, baseMediaPath) },
            { "android.intent.extra.focus", mediaInfo.DataCaptureIndex },
            { "output", captureMediaPath }
        };
        StartActivity(extras);
    }

    private static string GetPlaylist(MediaCommandParameter mediaInfo, string baseMediaPath)
    {
        var files = (mediaInfo.FileName ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries);
        return string.Join(",", files.Select(f => Path.Combine(baseMediaPath, mediaInfo.SurveyId ?? string.Empty, f.Trim())));
    }

    private void StartActivity(IDictionary<string, object> extras)
    {
        DependencyResolverProvider.Current.Resolve<IActivityStarter>().StartActivity(MediaPlayerActivityType, extras, RequestGalleryCode);
    }

    /// <summary>
    /// Takes a photo with the device camera into path; CapturePhotoManager hears of the result
    /// through MauiMainActivity.
    /// </summary>
    public void OpenCamera(string path)
    {
        var intent = new Android.Content.Intent(Android.Provider.MediaStore.ActionImageCapture);
        intent.PutExtra(Android.Provider.MediaStore.ExtraOutput, path);
        MauiMainApplication.CurrentActivity.StartActivityForResult(intent, RequestCameraRecordCode);
    }

    /// <summary>
    /// Removes what the web view cached of the interview pages; the app's own server serves them
    /// afresh for the next interview.
    /// </summary>
    public void ClearWebCache()
    {
        var webViewCache = Path.Combine(FileSystem.CacheDirectory, WebViewCacheFolder);
        if (Directory.Exists(webViewCache))
        {
            Directory.Delete(webViewCache, true);
        }
    }

    public void ClearWebViewCache() => ClearWebCache();

    public bool ExistsAssetFile(string filePath)
    {
        var folder = Path.GetDirectoryName(filePath) ?? string.Empty;
        var names = Android.App.Application.Context.Assets.List(folder);
        return names.Contains(Path.GetFileName(filePath));
    }

    public Stream GetAssetsFile(string path) => Android.App.Application.Context.Assets.Open(path);

    /// <summary>
    /// Texts the core shows outside the app's screens, kept as asset files named after their key.
    /// </summary>
    public string GetResourceString(string resourceName)
    {
        var path = Path.Combine(ResourcesFolder, resourceName + ".txt");
        if (!ExistsAssetFile(path))
        {
            return resourceName;
        }
        using var reader = new StreamReader(GetAssetsFile(path));
        return reader.ReadToEnd().Trim();
    }

    /// <summary>
    /// Duration in milliseconds, as a media player finds it once the file is prepared.
    /// </summary>
    public int MediaDuration(string mediaPath)
    {
        using var player = new Android.Media.MediaPlayer();
        player.SetDataSource(mediaPath);
        player.Prepare();
        return player.Duration;
    }

    public long ElapsedRealtime() => Android.OS.SystemClock.ElapsedRealtime();

    public string GetStringExtra(string key) => MauiMainApplication.CurrentActivity?.Intent?.GetStringExtra(key);

    public (long AvailableMegs, long TotalMegs) GetMemoryInfo()
    {
        var memoryInfo = new Android.App.ActivityManager.MemoryInfo();
        var activityManager = (Android.App.ActivityManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ActivityService);
        activityManager.GetMemoryInfo(memoryInfo);
        const long Megabyte = 1024 * 1024;
        return (memoryInfo.AvailMem / Megabyte, memoryInfo.TotalMem / Megabyte);
    }

    /// <summary>
    /// Binds the service clients again, so they talk to the server URL set now.
    /// </summary>
    public void InitApiClientSession()
    {
        MauiProgram.AddBindingsForServiceClients(DependencyResolverProvider.Current);
    }

    public void QuitApplication()
    {
        MauiMainApplication.CurrentActivity?.Finish();
        Microsoft.Maui.Controls.Application.Current?.Quit();
    }

    public void ShowPopupMenu(object view, IEnumerable<string> commands, Action<string> itemClickedCommand)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            var page = Microsoft.Maui.Controls.Application.Current?.MainPage;
            if (page == null)
            {
                return;
            }
            var chosen = await page.DisplayActionSheet(null, null, null, commands.ToArray()).ConfigureAwait(true);
            if (chosen != null)
            {
                itemClickedCommand(chosen);
            }
        });
    }

    public Task<bool> ShowDialogNotCancelableByTouchingOutside(string titleText, string messageText, string OkText)
    {
        return ShowDialogNotCancelableByTouchingOutside(titleText, messageText, OkText, null, false);
    }

    public Task<bool> ShowDialogNotCancelableByTouchingOutside(string titleText, string messageText, string OkText, string cancelText)
    {
        return ShowDialogNotCancelableByTouchingOutside(titleText, messageText, OkText, cancelText, false);
    }

    /// <summary>
    /// An HTML message is shown as its text, since the app's alert shows plain text.
    /// </summary>
    public Task<bool> ShowDialogNotCancelableByTouchingOutside(string titleText, string messageText, string OkText, string cancelText, bool isHtml)
    {
        var message = isHtml ? System.Text.RegularExpressions.Regex.Replace(messageText ?? string.Empty, "<[^>]+>", string.Empty) : messageText;
        return MainThread.InvokeOnMainThreadAsync(() =>
        {
            var page = Microsoft.Maui.Controls.Application.Current.MainPage;
            return string.IsNullOrEmpty(cancelText)
                ? page.DisplayAlert(titleText, message, OkText).ContinueWith(_ => true, TaskScheduler.Default)
                : page.DisplayAlert(titleText, message, OkText, cancelText);
        });
    }
}
