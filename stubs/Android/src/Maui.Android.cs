// Stand-in for MAUI's Android-only types (Microsoft.Maui.MauiApplication and
// MauiAppCompatActivity), which plain net10.0 MAUI lacks: the application builds the MAUI app
// when the device creates it; the activity is the one the app's window lives in.
using System;
using Android.Runtime;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        protected MauiApplication()
        {
        }

        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        public static MauiApplication Current { get; private set; }

        public IServiceProvider Services { get; protected set; }

        public IApplication Application { get; protected set; }

        protected abstract MauiApp CreateMauiApp();

        /// <summary>Builds the MAUI app and resolves its application object.</summary>
        public override void OnCreate()
        {
            Current = this;
            IPlatformApplication.Current = this;
            var mauiApp = CreateMauiApp();
            Services = mauiApp.Services;
            Application = (IApplication)Services.GetService(typeof(IApplication));
            base.OnCreate();
        }
    }

    public class MauiAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
    }
}

namespace Xamarin.Android.Net
{
    using System.Net.Http;

    /// <summary>
    /// Stand-in for the Android HTTP handler: the managed handler, with the connect and read
    /// timeouts kept as given (the managed stack has no per-read timeout to hand them to).
    /// </summary>
    public class AndroidClientHandler : HttpClientHandler
    {
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(120);

        public TimeSpan ReadTimeout { get; set; } = TimeSpan.FromHours(24);
    }
}
