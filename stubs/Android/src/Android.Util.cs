// Stand-in for Android.Util: the log (written to the device's logcat file), sizes, ranges,
// sparse arrays, display metrics and attribute sets.
using System;
using System.Collections.Generic;
using Android.App;

namespace Android.Util
{
    public enum LogPriority
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6,
        Assert = 7,
    }

    public static class Log
    {
        private static readonly string[] Letters = { "", "", "V", "D", "I", "W", "E", "A" };

        /// <summary>Returns the number of characters written, as Android's log does.</summary>
        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            // A null message is logged as empty here; Android's Log throws on a null message.
            msg ??= string.Empty;
            Device.WriteLog(Letters[(int)priority], tag, msg);
            return msg.Length;
        }

        public static int Verbose(string tag, string msg) => WriteLine(LogPriority.Verbose, tag, msg);
        public static int Debug(string tag, string msg) => WriteLine(LogPriority.Debug, tag, msg);
        public static int Info(string tag, string msg) => WriteLine(LogPriority.Info, tag, msg);
        public static int Warn(string tag, string msg) => WriteLine(LogPriority.Warn, tag, msg);
        public static int Error(string tag, string msg) => WriteLine(LogPriority.Error, tag, msg);
        public static int Wtf(string tag, string msg) => WriteLine(LogPriority.Assert, tag, msg);
    }

    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException(string message)
            : base(message)
        {
        }
    }

    public interface IAttributeSet
    {
    }

    public sealed class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        public override string ToString() => $"{Width}x{Height}";
    }

    public sealed class Range : Java.Lang.Object
    {
        public Range(Java.Lang.Object lower, Java.Lang.Object upper)
        {
            Lower = lower;
            Upper = upper;
        }

        public Java.Lang.Object Lower { get; }
        public Java.Lang.Object Upper { get; }
    }

    public sealed class SparseIntArray : Java.Lang.Object
    {
        private readonly SortedDictionary<int, int> _values = new SortedDictionary<int, int>();

        public void Append(int key, int value) => _values[key] = value;

        public int Get(int key) => _values.TryGetValue(key, out var value) ? value : 0;
    }

    public sealed class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed defaults, where a new Android DisplayMetrics starts at zero.
        /// </summary>
        public int WidthPixels { get; set; } = 1200;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 2f;
    }
}
