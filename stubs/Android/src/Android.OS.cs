// Stand-in for Android.OS: the device's build facts, storage statistics of the folder asked
// about, bundles, and handler threads (a thread running the work posted to its looper).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
        UpsideDownCake = 34,
    }

    public static class Build
    {
        public static string Brand => "generic";
        public static string Manufacturer => "generic";
        public static string Model => "Plain device";
        public static string Product => "plain_device";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
            public static string Release => "14";
        }
    }

    /// <summary>The device's storage folders: external storage is the external folder of the app's data folder.</summary>
    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Android.App.Device.Folder("external"));
    }

    public static class SystemClock
    {
        private static readonly Stopwatch SinceStart = Stopwatch.StartNew();

        /// <summary>Milliseconds since the device started (here: since the process started).</summary>
        public static long ElapsedRealtime() => SinceStart.ElapsedMilliseconds;
    }

    /// <summary>The object a bound service hands its clients; here it only carries the subclass's own state.</summary>
    public class Binder : Java.Lang.Object
    {
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutString(string key, string value) => _values[key] = value;

        public string GetString(string key) => _values.TryGetValue(key, out var value) ? value as string : null;
    }

    /// <summary>Free and total space of the file system holding the path.</summary>
    public class StatFs : Java.Lang.Object
    {
        private const long BlockBytes = 4096;
        private readonly DriveInfo _drive;

        public StatFs(string path)
        {
            Directory.CreateDirectory(path);
            _drive = new DriveInfo(Path.GetFullPath(path));
        }

        public long BlockSizeLong => BlockBytes;
        public long AvailableBlocksLong => _drive.AvailableFreeSpace / BlockBytes;
        public long BlockCountLong => _drive.TotalSize / BlockBytes;
        public int BlockSize => (int)BlockBytes;
        public int AvailableBlocks => (int)Math.Min(int.MaxValue, AvailableBlocksLong);
    }

    public sealed class Looper : Java.Lang.Object
    {
        internal BlockingCollection<Action> Queue { get; } = new BlockingCollection<Action>();
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler(Looper looper) => _looper = looper;

        public bool Post(Action action)
        {
            if (_looper.Queue.IsAddingCompleted)
            {
                return false;
            }
            _looper.Queue.Add(action);
            return true;
        }
    }

    public class HandlerThread : Java.Lang.Object
    {
        private readonly Thread _thread;

        public HandlerThread(string name)
        {
            _thread = new Thread(Loop) { Name = name, IsBackground = true };
        }

        public Looper Looper { get; } = new Looper();

        public void Start() => _thread.Start();

        /// <summary>Stops taking work; what was posted before still runs.</summary>
        public bool QuitSafely()
        {
            Looper.Queue.CompleteAdding();
            return true;
        }

        public void Join()
        {
            if (_thread.ThreadState != System.Threading.ThreadState.Unstarted)
            {
                _thread.Join();
            }
        }

        private void Loop()
        {
            foreach (var action in Looper.Queue.GetConsumingEnumerable())
            {
                action();
            }
        }
    }
}
