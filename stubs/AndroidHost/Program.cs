// Stands in for Android starting the app: the device's main thread, services and screen are
// installed, the server URL given once is stored as the app's first-run setting, then the
// process starts as Android starts it (the app's Application object, then its main activity and
// the activity's window) and the screen is shown on the console.
// Usage: AndroidHost <app data folder> [server url]
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Microsoft.Maui;
using Microsoft.Maui.Storage;
using Nfield.Capi.Client;
using Nfield.Capi.Client.Core.FormsInterfaces;

namespace AndroidHost
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: AndroidHost <app data folder> [server url]");
                return 1;
            }
            var host = Host.Install(Path.GetFullPath(args[0]), typeof(MauiMainApplication).Assembly);
            if (args.Length > 1 && !Preferences.ContainsKey(SettingKey.ApiUrl.ToString()))
            {
                Preferences.Set(SettingKey.ApiUrl.ToString(), args[1]);
            }
            if (args.Length > 1 && !Preferences.ContainsKey(SettingKey.AppRepository.ToString()))
            {
                // About's new-version check reads the app store page from this setting.
                Preferences.Set(SettingKey.AppRepository.ToString(), args[1]);
            }
            host.Activity = await host.Looper.Run(() => StartApp(host));
            await host.RunConsole(Console.In, Console.Out);
            return 0;
        }

        /// <summary>
        /// What Android does when the app is launched: creates the application object and calls its
        /// OnCreate, launches the main activity through its lifecycle, and gives the activity the
        /// app's window, which is then created, activated and resumed. Runs on the main thread.
        /// </summary>
        public static MauiMainActivity StartApp(Host host)
        {
            var application = new MauiMainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            var activity = (MauiMainActivity)ActivityDriver.Launch(typeof(MauiMainActivity), new Intent("android.intent.action.MAIN"));
            var window = (IWindow)host.Screen.OpenWindow(application.Application, application.Services);
            window.Created();
            window.Activated();
            window.Resumed();
            return activity;
        }
    }
}
