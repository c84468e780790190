using System;
using Android.App;
using Android.Runtime;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;

namespace Nfield.Capi.Client;

/// <summary>
/// The Android application: the device creates it when the process starts, and it builds the MAUI
/// app. It also keeps the activity the app's window lives in, for the code that needs an activity.
/// </summary>
public class MauiMainApplication : MauiApplication
{
    public MauiMainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }

    /// <summary>The activity last created; null until MauiMainActivity.OnCreate runs.</summary>
    public static Activity CurrentActivity { get; private set; }

    public static void UpdateCurrentActivity(Activity activity)
    {
        CurrentActivity = activity;
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
