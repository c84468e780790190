// Stand-in for the plain Android device the app runs on: where the app's files, databases and
// assets are, its package name, and the logcat. Settings (environment variables):
//   ANDROID_DATA_DIR      the app's data folder (default: <user data folder>/<package name>)
//   ANDROID_ASSETS_DIR    the app's assets folder (default: Assets beside the program)
//   ANDROID_PACKAGE_NAME  the package name (default: the entry assembly's name)
// The log goes to logcat.txt in the data folder.
using System;
using System.IO;
using System.Reflection;

namespace Android.App
{
    public static class Device
    {
        private static readonly object LogSync = new object();

        public static string PackageName { get; set; } =
            Environment.GetEnvironmentVariable("ANDROID_PACKAGE_NAME") ?? Assembly.GetEntryAssembly()?.GetName().Name ?? "app";

        public static string DataDirectory { get; set; } =
            Environment.GetEnvironmentVariable("ANDROID_DATA_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), PackageName);

        public static string AssetsDirectory { get; set; } =
            Environment.GetEnvironmentVariable("ANDROID_ASSETS_DIR") ?? Path.Combine(AppContext.BaseDirectory, "Assets");

        /// <summary>Creates the folder if needed and returns its path.</summary>
        internal static string Folder(params string[] parts)
        {
            var path = Path.Combine(DataDirectory, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }

        internal static void WriteLog(string priority, string tag, string message)
        {
            lock (LogSync)
            {
                File.AppendAllText(Path.Combine(Folder(), "logcat.txt"),
                    $"{DateTime.Now:MM-dd HH:mm:ss.fff} {priority}/{tag}: {message}{Environment.NewLine}");
            }
        }
    }
}
