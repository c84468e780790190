// Stand-in for Android.Content (Context, ContextWrapper, Intent), Android.Content.PM and
// Android.Content.Res (assets, resources, colour state lists, configuration), Android.Net.Uri,
// Android.Provider's action names and Android.Webkit's user agent and web storage. A context's
// files land in the device's data folder (see Device).
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Util;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        SingleTop = 0x20000000,
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string CameraService = "camera";
        public const string ActivityService = "activity";

        protected Context()
        {
        }

        protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public virtual string PackageName => Device.PackageName;

        public virtual Res.AssetManager Assets { get; } = new Res.AssetManager();

        public virtual Res.Resources Resources { get; } = new Res.Resources();

        public virtual Java.IO.File FilesDir => new Java.IO.File(Device.Folder("files"));

        public virtual Java.IO.File CacheDir => new Java.IO.File(Device.Folder("cache"));

        /// <summary>The app's folder on external storage, or a named subfolder of it (created).</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type) =>
            new Java.IO.File(type == null ? Device.Folder("external", "files") : Device.Folder("external", "files", type));

        public virtual Java.IO.File GetDatabasePath(string name) =>
            new Java.IO.File(Path.Combine(Device.Folder("databases"), name));

        /// <summary>
        /// Only camera and activity give a service here; Android also serves other names such as
        /// "window" and "location".
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            CameraService => new Hardware.Camera2.CameraManager(),
            ActivityService => new ActivityManager(),
            _ => null,
        };

        public virtual void StartActivity(Intent intent) => ActivityDriver.Start(null, intent, -1);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper(Context baseContext) => BaseContext = baseContext;

        protected ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public Context BaseContext { get; }
    }

    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action) => Action = action;

        public Intent(Context packageContext, Type type) => ComponentType = type;

        public string Action { get; set; }

        /// <summary>The activity class the intent names, if any.</summary>
        public Type ComponentType { get; }

        public Android.Net.Uri Data { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public IReadOnlyDictionary<string, object> Extras => _extras;

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, double value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, Java.Lang.Object value) => Put(name, value);

        public bool HasExtra(string name) => _extras.ContainsKey(name);

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var value) ? value?.ToString() : null;

        public int GetIntExtra(string name, int defaultValue) => _extras.TryGetValue(name, out var value) && value is int number ? number : defaultValue;

        public double GetDoubleExtra(string name, double defaultValue) => _extras.TryGetValue(name, out var value) && value is double number ? number : defaultValue;

        public bool GetBooleanExtra(string name, bool defaultValue) => _extras.TryGetValue(name, out var value) && value is bool flag ? flag : defaultValue;

        private Intent Put(string name, object value)
        {
            _extras[name] = value;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Mcc = 0x1,
        Mnc = 0x2,
        Locale = 0x4,
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
    }

    /// <summary>The orientations an activity can ask the screen for.</summary>
    public enum ScreenOrientation
    {
        Landscape = 0,
        Portrait = 1,
        Sensor = 4,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public abstract class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : AndroidException
        {
            public NameNotFoundException(string message)
                : base(message)
            {
            }
        }
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    /// <summary>The app's assets: files under the device's assets folder.</summary>
    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName)
        {
            var path = Path.Combine(Device.AssetsDirectory, fileName.TrimStart('/'));
            if (!File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }
            return File.OpenRead(path);
        }

        /// <summary>Names of the files and folders in an assets folder.</summary>
        public string[] List(string path)
        {
            var folder = Path.Combine(Device.AssetsDirectory, path ?? string.Empty);
            if (!Directory.Exists(folder))
            {
                return Array.Empty<string>();
            }
            var names = new List<string>();
            foreach (var entry in Directory.EnumerateFileSystemEntries(folder))
            {
                names.Add(Path.GetFileName(entry));
            }
            names.Sort(StringComparer.Ordinal);
            return names.ToArray();
        }
    }

    public class Resources : Java.Lang.Object
    {
        /// <summary>A set of style values; a plain device draws no styles, so it only names them.</summary>
        public class Theme : Java.Lang.Object
        {
        }

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public Configuration Configuration { get; } = new Configuration();
    }

    /// <summary>Colours for view states; the colour of the first matching state set wins.</summary>
    public class ColorStateList : Java.Lang.Object
    {
        private readonly int[][] _states;
        private readonly int[] _colors;

        public ColorStateList(int[][] states, int[] colors)
        {
            _states = states;
            _colors = colors;
        }

        public int DefaultColor => _colors.Length > 0 ? _colors[0] : 0;

        public static ColorStateList ValueOf(Android.Graphics.Color color) =>
            new ColorStateList(new[] { Array.Empty<int>() }, new[] { color.ToArgb() });

        public int GetColorForState(int[] stateSet, int defaultColor)
        {
            for (var i = 0; i < _states.Length; i++)
            {
                var matches = true;
                foreach (var state in _states[i])
                {
                    var wanted = state > 0;
                    if (Array.IndexOf(stateSet, Math.Abs(state)) >= 0 != wanted)
                    {
                        matches = false;
                        break;
                    }
                }
                if (matches)
                {
                    return _colors[i];
                }
            }
            return defaultColor;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text) => _text = text;

        public static Uri Parse(string uriString) => uriString == null ? throw new Java.Lang.NullPointerException("uriString") : new Uri(uriString);

        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + ssp + (string.IsNullOrEmpty(fragment) ? string.Empty : "#" + fragment));

        /// <summary>
        /// The path is not escaped here; Android's FromFile encodes characters such as spaces.
        /// </summary>
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public string Scheme
        {
            get
            {
                var colon = _text.IndexOf(':');
                var slash = _text.IndexOf('/');
                return colon > 0 && (slash < 0 || colon < slash) ? _text.Substring(0, colon) : null;
            }
        }

        /// <summary>The path: for "file:///a/b" it is "/a/b", for a plain "/a/b" the text itself.</summary>
        public string Path => Scheme == null ? _text
            : System.Uri.TryCreate(_text, UriKind.Absolute, out var parsed) ? System.Uri.UnescapeDataString(parsed.AbsolutePath) : null;

        public override string ToString() => _text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Webkit
{
    /// <summary>The web view's stored data (local storage, databases): kept in the data folder's webview/.</summary>
    public sealed class WebStorage : Java.Lang.Object
    {
        private WebStorage()
        {
        }

        public static WebStorage Instance { get; } = new WebStorage();

        public void DeleteAllData()
        {
            var folder = Path.Combine(Device.DataDirectory, "webview");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }
    }

    public static class WebSettings
    {
        /// <summary>The user agent the device's web view sends, built from the device's build facts.</summary>
        public static string GetDefaultUserAgent(Content.Context context) =>
            $"Mozilla/5.0 (Linux; Android {OS.Build.VERSION.Release}; {OS.Build.Model}; wv) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Mobile Safari/537.36";
    }
}
