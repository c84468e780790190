/*
 * Hosts the Xamarin.Forms app in an Android activity that also opens for capi-client links.
 * OnCreate initialises the platform libraries and writes version info into settings. It then
 * resolves photo, media and environment services from DependencyResolverProvider and loads App.
 * Results started elsewhere come back through OnActivityResult and are routed to those services by
 * request code, and permission results go to the Permissions plugin. Each lifecycle callback is
 * logged before its base call, and destroying the activity quits the application. A few static
 * methods are exported to Java by name: they read the culture, get or set the address-detail
 * setting, and take a screenshot.
 */
namespace Nfield.Capi.Client
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Runtime;
    using Nfield.Capi.Client.Core.Media;
    using Nfield.Capi.Client.Forms;
    using Nfield.Capi.Client.Forms.Core.Logging;
    using TordeRia;
    using TordeRia.DependencyInjection;
    using Plugin.CurrentActivity;
    using Plugin.DeviceOrientation;
    using Plugin.Permissions;
    using Serilog;
    using Xamarin.Essentials;
    using Core.FormsInterfaces;
    using Xamarin.Forms;

    /// <summary>
    /// Forms main activity.
    /// </summary>
    [IntentFilter(
        new[] { Intent.ActionView },
        DataScheme = "capi-client",
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable, })]
    public class FormsMainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        private ICapturePhotoManager _capturePhotoManager;
        private IMediaManager _mediaManager;
        private IEnvironmentFuncs _environmentFuncs;

        protected ILogger Log { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Passed to SetVersionInfo; as false it leaves the strict-mode prefix off the stored
            // version text.
            bool strictMode = false;
            SetTheme(Resource.Style.MainTheme);

            // The tab and toolbar layouts are assigned before base.OnCreate, which is where
            // FormsAppCompatActivity picks them up.
            TabLayoutResource = Resource.Layout.tabs;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            // Essentials, Forms and the current-activity plugin are set up before LoadApplication
            // creates any Forms page or service.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            global::Xamarin.Forms.FormsMaterial.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Activity = this;

            SetVersionInfo(strictMode);

            this.Log = Logger.Instance.ForContext(this.GetType());

            this.LogLifecyleStateChange(nameof(this.OnCreate));

            // Resolved before LoadApplication, so OnActivityResult and OnDestroy can use them once
            // the app is running.
            _capturePhotoManager = DependencyResolverProvider.Current.Resolve<ICapturePhotoManager>();
            _mediaManager = DependencyResolverProvider.Current.Resolve<IMediaManager>();
            _environmentFuncs = DependencyResolverProvider.Current.Resolve<IEnvironmentFuncs>();
            LoadApplication(this.CreateFormsApplication());
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            // The plugin is told the new orientation only after the base handler has processed the
            // configuration.
            Ensure.ArgumentNotNull(newConfig, nameof(newConfig));
            base.OnConfigurationChanged(newConfig);

            //Notify the underlying Forms DeviceOrientation Plugin that the Orientation has been changed
            DeviceOrientationImplementation.NotifyOrientationChange(newConfig.Orientation, true);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            const Result ResultOk = Result.Ok;
            // The request code picks the receiver. 2 tells the photo manager whether the result
            // was Ok, 1 passes a recording status to the media manager, and 3 ends alignment; any
            // other code is ignored.
            switch (requestCode)
            {
                case 2:
                    _capturePhotoManager.PhotoCaptured(resultCode.Equals(ResultOk));
                    break;
                case 1:
                    // Action / Recording status 
                    string status = string.Empty;

                    if (resultCode.Equals(ResultOk))
                    {
                        string path = data?.GetStringExtra("output");
                        if (path != null)
                        {
                            // Keeps the file name after the last slash: "/x/y/a1.mp4" gives
                            // lastSlash 4 and status "a1.mp4". A path with no slash gives
                            // lastSlash -1 and keeps the whole path.
                            int lastSlash = path.LastIndexOf('/');
                            status = path.Substring(lastSlash + 1, path.Length - (lastSlash + 1));
                        }
                    }

                    _mediaManager.MediaEnded(status);
                    break;
                case 3:
                    _mediaManager.AlignmentEnded();
                    break;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwarded so permission requests made through the Permissions plugin receive their
            // results; the base handler is not called.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "No matter the exception. Use en-GB on fail")]
        private App CreateFormsApplication()
        {
            // App gets the shared resolver, and Init receives the "WDTesting" intent extra, which
            // is null when the launching intent lacks it.
            App app = new App(DependencyResolverProvider.Current);
            app.Init(this.Intent.GetStringExtra("WDTesting"));

            return app;
        }

        // Builds the text stored under SettingKey.VersionInfo from three parts joined by CRLF: the
        // version name and build string from AppInfo, then the contents of the VersionInfo.txt
        // asset. The strict-mode line is put in front when asked. An IOException is logged as
        // information and a NameNotFoundException as an error, and in either case startup
        // continues.
        private void SetVersionInfo(bool enableStrictMode)
        {
            try
            {
                ISettingsManager settingsManager = DependencyResolverProvider.Current.Resolve<ISettingsManager>();
                Stream stream = this.Assets.Open("VersionInfo.txt");

                if (stream != null)
                {
                    using StreamReader reader = new StreamReader(stream);

                    string versionInfo = reader.ReadToEnd();
                    string versionCode = AppInfo.BuildString;
                    string context = "Version Name: " + AppInfo.VersionString + "\r\nVersion Code: " + versionCode + "\r\n" + versionInfo;
                    context = !enableStrictMode ? context : "Strict Mode (DEBUG): Enabled\r\n" + context;

                    settingsManager.SetSetting(SettingKey.VersionInfo, context);
                }
            }
            catch (IOException ex)
            {
                this.Log.Information(ex.Message + " : VersionInfo not found");
            }
            catch (Android.Content.PM.PackageManager.NameNotFoundException ex)
            {
                this.Log.Error(ex.Message);
            }
        }

        // Shared by the lifecycle overrides; the message goes out at Information level through the
        // context logger created in OnCreate.
        private void LogLifecyleStateChange(string eventName)
        {
            this.Log.Information(string.Format(
                    CultureInfo.InvariantCulture,
                    $"Activity lifecycle state changed, executing event: {eventName}"));
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            this.LogLifecyleStateChange(nameof(this.OnPostCreate));

            base.OnPostCreate(savedInstanceState);
        }

        protected override void OnStart()
        {
            this.LogLifecyleStateChange(nameof(this.OnStart));

            base.OnStart();
        }

        protected override void OnResume()
        {
            this.LogLifecyleStateChange(nameof(this.OnResume));

            base.OnResume();
        }

        protected override void OnPostResume()
        {
            this.LogLifecyleStateChange(nameof(this.OnPostResume));

            base.OnPostResume();
        }

        protected override void OnPause()
        {
            this.LogLifecyleStateChange(nameof(this.OnPause));

            base.OnPause();
        }

        protected override void OnStop()
        {
            this.LogLifecyleStateChange(nameof(this.OnStop));

            base.OnStop();
        }

        protected override void OnDestroy()
        {
            // Writes straight to the Android log and swallows any error there, so the finally
            // block still runs base.OnDestroy and then quits the application.
            try
            {
                var type = this.GetType();
                Android.Util.Log.WriteLine(Android.Util.LogPriority.Debug, type.FullName, nameof(this.OnDestroy));
            }
            catch
            {
            }
            finally
            {
                base.OnDestroy();
                _environmentFuncs.QuitApplication();
            }
        }

        protected override void OnRestart()
        {
            this.LogLifecyleStateChange(nameof(this.OnRestart));

            base.OnRestart();
        }

        // Exported by name so Java callers can read the current thread's culture name, such as
        // "en-GB".
        [Java.Interop.Export("GetDeviceCultureBackdoor")]
        public static string GetDeviceCultureBackdoor()
        {
            return Thread.CurrentThread.CurrentCulture.Name;
        }

        // The static exports have no instance fields, so each one resolves the settings manager
        // anew to use SettingKey.ShowDetailOfAddresses.
        [Java.Interop.Export("IsShowingAllAddresses")]
        public static bool IsShowingAllAddresses()
        {
            var settingsManager = DependencyResolverProvider.Current.Resolve<ISettingsManager>();
            return settingsManager.GetBool(SettingKey.ShowDetailOfAddresses);
        }

        [Java.Interop.Export("SetShowingAllAddresses")]
        public static void SetShowingAllAddresses(bool value)
        {
            var settingsManager = DependencyResolverProvider.Current.Resolve<ISettingsManager>();
            settingsManager.SetBool(SettingKey.ShowDetailOfAddresses, value);
        }

        // Blocks on the capture and stream tasks, copies the image into memory and returns it as
        // Base64 after a "-->" marker, all in one string.
        [Java.Interop.Export("TakeScreenshot")]
        public static string TakeScreenshot()
        {
            var captureTask = Screenshot.CaptureAsync();
            captureTask.Wait();


            var streamTask = captureTask.Result.OpenReadAsync();
            streamTask.Wait();
            byte[] imageBytes;
            using (var memoryStream = new MemoryStream())
            {
                streamTask.Result.CopyTo(memoryStream);
                imageBytes = memoryStream.ToArray();
            }
            return "-->" + Convert.ToBase64String(imageBytes);
        }
    }
}
