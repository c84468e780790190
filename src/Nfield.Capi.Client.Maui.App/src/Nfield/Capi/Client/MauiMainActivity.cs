/*
 * Hosts the MAUI app on Android and also receives "capi-client" links. OnCreate registers the
 * activity as current, stores version text in settings, creates the logger and resolves three
 * services. OnActivityResult later hands camera, gallery and voice results to those services by
 * request code. OnDestroy hands shutdown to one of them. The other lifecycle overrides only log,
 * and the exported static methods let Java callers read or change app state by name.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Versioning;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Java.Interop;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.Maui.Core.Logging;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Maui.Views;
using TordeRia;
using Serilog;
using _Microsoft.Android.Resource.Designer;

namespace Nfield.Capi.Client;

[SupportedOSPlatform("android21.0")]
[IntentFilter(new[] { "android.intent.action.VIEW" }, Categories = new[] { "android.intent.category.DEFAULT", "android.intent.category.BROWSABLE" }, DataScheme = "capi-client")]
public class MauiMainActivity : MauiAppCompatActivity
{
    // OnActivityResult routes results by these values, so each one must stay distinct.
    private const int RequestGalleryCode = 1;
    private const int RequestCameraRecordCode = 2;
    private const int RequestVoiceRecordCode = 3;

    private ICapturePhotoManager _capturePhotoManager;
    private IMediaManager _mediaManager;
    private IEnvironmentFuncs _environmentFuncs;
    protected ILogger Log { get; set; }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        CheckForStrictMode();

        // The theme is set before base.OnCreate so it is already in force when the base activity
        // builds its views.
        SetTheme(Resource.Style.ActivityTheme);
        base.OnCreate(savedInstanceState);

        MauiMainApplication.UpdateCurrentActivity(this);
        // SetVersionInfo runs before Log is assigned, so its catch blocks use the null-conditional
        // and write nothing during creation.
        SetVersionInfo();

        Log = Logger.Instance.ForContext(GetType());
            
        LogLifecyleStateChange(nameof(OnCreate));

        // These fields are set only here; OnActivityResult and OnDestroy use them without null
        // checks.
        _capturePhotoManager = DependencyResolverProvider.Current.Resolve<ICapturePhotoManager>();
        _mediaManager = DependencyResolverProvider.Current.Resolve<IMediaManager>();
        _environmentFuncs = DependencyResolverProvider.Current.Resolve<IEnvironmentFuncs>();
    }
        
    private void CheckForStrictMode()
    {

    }

    public override void OnConfigurationChanged(Configuration newConfig)
    {
        // A null configuration throws here, before the base class sees it.
        Ensure.ArgumentNotNull(newConfig, "newConfig");
        base.OnConfigurationChanged(newConfig);
    }
    
    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        base.OnActivityResult(requestCode, resultCode, data);
        
        // Any other request code is passed to the base class only, with no further handling.
        switch (requestCode)
        {
            case RequestCameraRecordCode:
                // The manager gets true only for Result.Ok; a cancel or any other code gives
                // false.
                _capturePhotoManager.PhotoCaptured(resultCode.Equals(Result.Ok));
                break;
            case RequestGalleryCode:
                // The name stays empty on a cancel, on a null intent or a missing "output" extra,
                // and MediaEnded is still called with it.
                var fileName = string.Empty;
                
                if (resultCode.Equals(Result.Ok))
                {
                    var uri = data?.GetStringExtra("output");
                    if (uri != null)
                    {
                        // Keeps the text after the last slash, e.g. "a/b/clip.mp4" gives
                        // "clip.mp4"; with no slash idx is -1 and the whole string is kept.
                        var idx = uri.LastIndexOf('/');
                        fileName = uri[(idx + 1)..];
                    }
                }

                _mediaManager.MediaEnded(fileName);
                break;
            case RequestVoiceRecordCode:
                // Called whatever the result code is.
                _mediaManager.AlignmentEnded();
                break;
        }
    }

    private void SetVersionInfo()
    {
        try
        {
            var setting = DependencyResolverProvider.Current.Resolve<ISettingsManager>();
            // With no asset stream nothing is stored and the version setting keeps its earlier
            // value.
            var stream = Assets?.Open("VersionInfo.txt");

            if (stream != null)
            {
                using var reader = new StreamReader(stream);
                var content = reader.ReadToEnd();
                var build = AppInfo.BuildString;
                // Joins the version name and build number from AppInfo, each on its own CRLF line,
                // with the asset's text after them.
                var version = $"Version Name: {AppInfo.VersionString}\r\nVersion Code: {build}\r\n{content}";
                // The strict-mode line is put first only when the launching intent's "StrictMode"
                // extra equals "Yes", ignoring case.
                version = !"Yes".Equals(this.Intent?.GetStringExtra("StrictMode"), StringComparison.OrdinalIgnoreCase) ? version : "Strict Mode (DEBUG): Enabled\r\n" + version;
                setting.SetSetting(SettingKey.Version, version);
            }
        }
        catch (Java.IO.FileNotFoundException ex)
        {
            Log?.Error(ex.Message + " : VersionInfo not found");
        }
        catch (IOException ex)
        {
            Log?.Error(ex.Message + " : VersionInfo not found");
        }
        catch (PackageManager.NameNotFoundException ex)
        {
            Log?.Error("NameNotFoundException: " + ex.Message);
        }
    }

    private void LogLifecyleStateChange(string eventName)
    {
        Log.Information(string.Format(CultureInfo.InvariantCulture, "Activity lifecycle state changed, executing event: " + eventName));
    }

    protected override void OnPostCreate(Bundle savedInstanceState)
    {
        LogLifecyleStateChange(nameof(OnPostCreate));
        base.OnPostCreate(savedInstanceState);
    }

    protected override void OnStart()
    {
        LogLifecyleStateChange(nameof(OnStart));
        base.OnStart();
    }

    protected override void OnResume()
    {
        LogLifecyleStateChange(nameof(OnResume));
        base.OnResume();
    }
    
    protected override void OnPostResume()
    {
        LogLifecyleStateChange(nameof(OnPostResume));
        base.OnPostResume();
    }
    
    protected override void OnPause()
    {
        LogLifecyleStateChange(nameof(OnPause));
        base.OnPause();
    }
    
    protected override void OnStop()
    {
        LogLifecyleStateChange(nameof(OnStop));
        base.OnStop();
    }

    protected override void OnDestroy()
    {
        try
        {
            try
            {
                var className = GetType();
                // Writes straight to the Android log rather than through Log, and the empty catch
                // swallows any failure.
                Android.Util.Log.WriteLine(LogPriority.Debug, className.FullName, nameof(OnDestroy));
            }
            catch{}
        }
        finally
        {
            // base.OnDestroy runs once, before QuitApplication, in the finally so it runs even if
            // the debug logging above throws.
            base.OnDestroy();
            // Runs after base.OnDestroy in the same finally block.
            _environmentFuncs.QuitApplication();
        }
    }
    
    protected override void OnRestart()
    {
        LogLifecyleStateChange(nameof(OnRestart));
        base.OnRestart();
    }
    #region Backdoors

    // Export makes each method in this region callable from Java under the given name.
    [Export("GetDeviceCultureBackdoor")]
    public static string GetDeviceCultureBackdoor()
    {
        // Returns the culture name of whichever thread makes the call.
        return Thread.CurrentThread.CurrentCulture.Name;
    }

    [Export("GetLastToastText")]
    public static string GetLastToastText()
    {
        try
        {
            // Any exception while reading the text gives an empty string.
            return Dialogs.LastToastText;
        }
        catch
        {
            return string.Empty;
        }
    }
    
    [Export("GetDeviceHeight")]
    public static double GetDeviceHeight()
    {
        // Reads the main display's height from DeviceDisplay at the time of the call.
        return DeviceDisplay.Current.MainDisplayInfo.Height;
    }

    [Export("IsShowingAllAddresses")]
    public static bool IsShowingAllAddresses()
    {
        var setting = DependencyResolverProvider.Current.Resolve<ISettingsManager>();
        // Uses the same ISettingsManager setting that SetShowingAllAddresses writes.
        return setting.GetBool(SettingKey.ShowAllAddresses);
    }

    [Export("SetShowingAllAddresses")]
    public static void SetShowingAllAddresses(bool value)
    {
        var setting = DependencyResolverProvider.Current.Resolve<ISettingsManager>();
        setting.SetBool(SettingKey.ShowAllAddresses, value);
    }

    [Export("SignOut")]
    public static void SignOut()
    {
        var signoutFunc = DependencyResolverProvider.Current.Resolve<ISignOutFunction>();
        var mainPage = DependencyResolverProvider.Current.Resolve<IMainNavigationPage>();
        // The stack is cleared first, then the caller's thread blocks until sign-out finishes and
        // then until navigation to sign-in finishes.
        mainPage.RootPageNavigationStack.Clear();
        signoutFunc.ExecuteAsync().Wait();
        mainPage.NavigateTo(NavigationItemId.SignIn, false).Wait();
    }

    [Export("TakeScreenshot")]
    public static string TakeScreenshot()
    {
        // Each step blocks until its task completes; the capture is read back as PNG at quality
        // 100.
        var screenshotTask = Screenshot.CaptureAsync();
        screenshotTask.Wait();
        var streamTask = screenshotTask.Result.OpenReadAsync(ScreenshotFormat.Png, 100);
        streamTask.Wait();
        byte[] imageBytes;
        using (var ms = new MemoryStream())
        {
            streamTask.Result.CopyTo(ms);
            imageBytes = ms.ToArray();
        }

        // The Base64 text comes after the literal "-->" marker.
        return "-->" + Convert.ToBase64String(imageBytes);
    }

    #endregion
}
