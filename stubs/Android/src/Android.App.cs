// Stand-in for Android.App: the application context, activities and their lifecycle, results
// handed back to the starting activity, alert dialogs and the activity manager. On this plain
// device an intent naming an activity class starts that activity in this process; an image
// capture request writes a blank JPEG where the intent's "output" extra says, a video capture
// request an empty MP4; other system screens (settings pages) are only logged.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using SkiaSharp;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public SoftInput SoftInputMode { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    public class Application : ContextWrapper
    {
        private static Context _context;

        /// <summary>
        /// Every Application made here replaces the static Context; Android makes one per process.
        /// </summary>
        public Application()
            : base(null)
        {
            _context = this;
        }

        protected Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
            _context = this;
        }

        /// <summary>The application's context: the last application object created.</summary>
        public static Context Context => _context ??= new Application();

        public virtual void OnCreate()
        {
        }
    }

    internal enum ActivityState
    {
        New,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed,
    }

    public class Activity : ContextThemeWrapper
    {
        private View _contentView;

        public Activity()
            : base(Application.Context, 0)
        {
        }

        protected Activity(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public Intent Intent { get; set; } = new Intent();

        public bool IsFinishing { get; private set; }

        /// <summary>The orientation the activity asked for; a plain device's screen does not turn.</summary>
        public Content.PM.ScreenOrientation RequestedOrientation { get; set; } = Content.PM.ScreenOrientation.Sensor;

        public IWindowManager WindowManager { get; } = new WindowManager();

        internal ActivityState State { get; set; }
        internal Activity Caller { get; set; }
        internal int RequestCode { get; set; } = -1;
        internal Result ResultCode { get; private set; } = Result.Canceled;
        internal Intent ResultData { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) => State = ActivityState.Created;
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() => State = ActivityState.Started;
        protected virtual void OnRestart() { }
        protected virtual void OnResume() => State = ActivityState.Resumed;
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() => State = ActivityState.Paused;
        protected virtual void OnStop() => State = ActivityState.Stopped;
        protected virtual void OnDestroy() => State = ActivityState.Destroyed;
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnConfigurationChanged(Configuration newConfig) { }

        public virtual void OnBackPressed() => Finish();

        public void SetContentView(int layoutResId) => _contentView = LayoutInflater.From(this).Inflate(layoutResId, null, false);

        public void SetContentView(View view) => _contentView = view;

        /// <summary>The view the activity set as its content, as the device's screen shows it.</summary>
        public View ContentView => _contentView;

        public View FindViewById(int id) => _contentView?.FindViewById(id);

        public T FindViewById<T>(int id)
            where T : View => (T)FindViewById(id);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            ActivityDriver.Finish(this);
        }

        /// <summary>Finishes this activity and the ones that started it, as leaving the app does.</summary>
        public void FinishAffinity()
        {
            for (var activity = this; activity != null; activity = activity.Caller)
            {
                activity.Finish();
            }
        }

        public void StartActivityForResult(Intent intent, int requestCode) => ActivityDriver.Start(this, intent, requestCode);

        public override void StartActivity(Intent intent) => ActivityDriver.Start(this, intent, -1);

        // The driver runs the lifecycle callbacks through these.
        internal void PerformCreate(Bundle state) { OnCreate(state); OnPostCreate(state); }
        internal void PerformStart() => OnStart();
        internal void PerformRestart() { OnRestart(); OnStart(); }
        internal void PerformResume()
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;
            OnResume();
            OnPostResume();
        }
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    /// <summary>
    /// The device's part in running activities: it launches them, runs their lifecycle callbacks in
    /// Android's order and hands results back. The host uses it for the app's main activity.
    /// </summary>
    public static class ActivityDriver
    {
        /// <summary>Creates the activity and brings it to the resumed state.</summary>
        public static Activity Launch(Type activityType, Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(activityType);
            activity.Intent = intent ?? new Intent();
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            return activity;
        }

        /// <summary>Pauses and stops the activity, as when the app goes to the background.</summary>
        public static void Background(Activity activity)
        {
            activity.PerformPause();
            activity.PerformStop();
        }

        /// <summary>Brings a stopped activity back.</summary>
        public static void Foreground(Activity activity)
        {
            activity.PerformRestart();
            activity.PerformResume();
        }

        internal static void Start(Activity caller, Intent intent, int requestCode)
        {
            if (intent.ComponentType != null)
            {
                caller?.PerformPause();
                var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
                activity.Intent = intent;
                activity.Caller = caller;
                activity.RequestCode = requestCode;
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
                if (!activity.IsFinishing)
                {
                    caller?.PerformStop();
                }
                return;
            }

            Util.Log.Info("ActivityManager", $"START action={intent.Action} data={intent.Data}");
            var result = Result.Canceled;
            var output = OutputPath(intent);
            switch (intent.Action)
            {
                case Provider.MediaStore.ActionImageCapture when output != null:
                    WriteBlankJpeg(output);
                    result = Result.Ok;
                    break;
                case Provider.MediaStore.ActionVideoCapture when output != null:
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(output)));
                    File.WriteAllBytes(output, Array.Empty<byte>());
                    result = Result.Ok;
                    break;
            }

            if (caller != null && requestCode >= 0)
            {
                // The result arrives before Start returns, with no data; Android delivers it only
                // after the started activity finishes.
                caller.PerformActivityResult(requestCode, result, null);
            }
        }

        internal static void Finish(Activity activity)
        {
            if (activity.State == ActivityState.Resumed)
            {
                activity.PerformPause();
            }
            var caller = activity.Caller;
            if (caller != null)
            {
                if (activity.RequestCode >= 0)
                {
                    caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                }
                if (caller.State == ActivityState.Stopped)
                {
                    caller.PerformRestart();
                }
                if (caller.State != ActivityState.Resumed && caller.State != ActivityState.Destroyed)
                {
                    caller.PerformResume();
                }
            }
            if (activity.State != ActivityState.Stopped && activity.State != ActivityState.New)
            {
                activity.PerformStop();
            }
            activity.PerformDestroy();
        }

        private static string OutputPath(Intent intent)
        {
            if (!intent.Extras.TryGetValue(Provider.MediaStore.ExtraOutput, out var output) || output == null)
            {
                return null;
            }
            return output is Android.Net.Uri uri ? uri.Path : output.ToString();
        }

        /// <summary>What the camera of a plain device sees: a white 640x480 picture.</summary>
        private static void WriteBlankJpeg(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using var bitmap = new SKBitmap(640, 480);
            bitmap.Erase(SKColors.White);
            using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90);
            using var file = File.Create(path);
            data.SaveTo(file);
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        public class MemoryInfo : Java.Lang.Object
        {
            public long AvailMem { get; set; }
            public long TotalMem { get; set; }
            public bool LowMemory { get; set; }
        }

        /// <summary>Fills in the memory the runtime may use and how much of it is free.</summary>
        public void GetMemoryInfo(MemoryInfo outInfo)
        {
            var gc = GC.GetGCMemoryInfo();
            outInfo.TotalMem = gc.TotalAvailableMemoryBytes;
            // These figures come from the .NET GC, not from the device's RAM as on Android.
            outInfo.AvailMem = Math.Max(0, gc.TotalAvailableMemoryBytes - gc.MemoryLoadBytes);
            outInfo.LowMemory = gc.MemoryLoadBytes >= gc.HighMemoryLoadThresholdBytes;
        }
    }

    public class Dialog : Java.Lang.Object
    {
        /// <summary>Raised when a dialog is shown, for whatever draws the screen; else it is logged.</summary>
        public static event EventHandler Shown;

        public bool IsShowing { get; private set; }

        public virtual void Show()
        {
            IsShowing = true;
            if (Shown != null)
            {
                Shown(this, EventArgs.Empty);
            }
            else
            {
                Util.Log.Info("Dialog", ToString());
            }
        }

        public virtual void Dismiss() => IsShowing = false;
    }

    public class AlertDialog : Dialog
    {
        private readonly Dictionary<DialogButtonType, (string Text, EventHandler<DialogClickEventArgs> Handler)> _buttons = new();

        public string Title { get; private set; }
        public string Message { get; private set; }

        public IReadOnlyDictionary<DialogButtonType, string> Buttons
        {
            get
            {
                var texts = new Dictionary<DialogButtonType, string>();
                foreach (var button in _buttons)
                {
                    texts[button.Key] = button.Value.Text;
                }
                return texts;
            }
        }

        /// <summary>Presses one of the dialog's buttons: runs its handler and closes the dialog.</summary>
        public void Click(DialogButtonType which)
        {
            // Dismissed before the handler runs; Android runs the button's handler first.
            Dismiss();
            if (_buttons.TryGetValue(which, out var button))
            {
                button.Handler?.Invoke(this, new DialogClickEventArgs(which));
            }
        }

        public override string ToString() => $"{Title}: {Message} [{string.Join(", ", Buttons.Values)}]";

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog _dialog = new AlertDialog();

            /// <summary>
            /// The context is ignored here; Android uses it for the dialog's window and theme.
            /// </summary>
            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Positive, text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Negative, text, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Neutral, text, handler);

            /// <summary>
            /// Create and Show return the same dialog on every call, unlike Android, which builds a
            /// new one each time.
            /// </summary>
            public AlertDialog Create() => _dialog;

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }

            private Builder SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog._buttons[which] = (text, handler);
                return this;
            }
        }
    }
}

namespace Android.Content
{
    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(DialogButtonType which) => Which = which;

        public DialogButtonType Which { get; }
    }
}

namespace Plugin.CurrentActivity
{
    /// <summary>Stand-in for the CurrentActivity plugin: the activity the device resumed last.</summary>
    public sealed class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Android.App.Activity Activity { get; set; }
    }
}
