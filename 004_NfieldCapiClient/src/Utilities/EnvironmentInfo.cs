/*
 * Reports device, OS, locale, storage and app version details for the rest of the client,
 * registered as a singleton for IEnvironmentInfo. No value is cached: each property reads Android
 * Build data, the Java default locale, Application.Context or Xamarin.Essentials on every access,
 * so later locale or storage changes show up.
 */
using System;
using Android.App;
using Android.Webkit;
using Obdetec.Capi.Client.Core.FormsInterfaces;
using TordeRia.DependencyInjection;
using Xamarin.Essentials;
using AndroidOS = Android.OS;

namespace Obdetec.Capi.Client.Utilities
{
    [Binding(typeof(IEnvironmentInfo), Behavior = BindingBehavior.Singleton)]
    public class EnvironmentInfo : IEnvironmentInfo
    {
        public string DeviceBrand => AndroidOS.Build.Brand;

        public string DeviceProductName => AndroidOS.Build.Product;

        public int OsBuildVersion => (int)AndroidOS.Build.VERSION.SdkInt;

        /// <summary>
        /// Invariant formatting keeps the API number free of culture-specific digits; for
        /// VersionString "11" and SdkInt 30 the result is "Android 11 (API level 30)".
        /// </summary>
        public string OperatingSystemVersion => FormattableString.Invariant($"Android {DeviceInfo.VersionString} (API level {OsBuildVersion})");

        /// <summary>
        /// Language and country joined by an underscore, e.g. "en" and "US" give "en_US"; an empty
        /// country gives "en_".
        /// </summary>
        public string CurrentLocale => $"{Java.Util.Locale.Default.Language}_{Java.Util.Locale.Default.Country}";

        public string CurrentLanguage => Java.Util.Locale.Default.Language;

        public string CurrentCountry => Java.Util.Locale.Default.Country;

        public string ExternalStoragePath => Application.Context.GetExternalFilesDir(null).Path;

        public string PublicImagesFolder => Application.Context.GetExternalFilesDir(AndroidOS.Environment.DirectoryPictures).Path;

        public string DeviceHttpUserAgent => WebSettings.GetDefaultUserAgent(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);

        public virtual long AvailableStorageSpace
        {
            get
            {
                using (var stat = new AndroidOS.StatFs(ExternalStoragePath))
                {
                    // Free bytes are free blocks times block size, e.g. 1000 blocks of 4096 bytes
                    // give 4,096,000.
                    return stat.AvailableBlocksLong * stat.BlockSizeLong;
                }
            }
        }

        public int PortraitMode => 1;

        public int LandscapeMode => 2;

        public Version AppVersion => AppInfo.Version;

        public string AppVersionCode => AppInfo.BuildString;

        public string GetDatabasePath(string database)
        {
            // The null-conditional returns null instead of throwing when the context returns no
            // file.
            return Application.Context.GetDatabasePath(database)?.AbsolutePath;
        }
    }
}
