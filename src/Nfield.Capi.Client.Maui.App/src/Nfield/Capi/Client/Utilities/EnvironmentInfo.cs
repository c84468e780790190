/*
 * Reports device, OS, locale, storage and app version details from Android and MAUI APIs, and each
 * property is read afresh on every access. The Binding attribute registers the class for
 * IEnvironmentInfo with BindingBehavior.Singleton.
 */
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Utilities;

[Binding(typeof(IEnvironmentInfo), Behavior = BindingBehavior.Singleton)]
public class EnvironmentInfo : IEnvironmentInfo
{
    public string DeviceBrand => Android.OS.Build.Brand;
    public string DeviceProductName => Android.OS.Build.Product;
    public int OsBuildVersion => (int)Android.OS.Build.VERSION.SdkInt;
    /// <summary>
    /// Invariant formatting keeps the text the same in any culture: the MAUI version string, then
    /// the SDK level in brackets.
    /// </summary>
    public string OperatingSystemVersion => FormattableString.Invariant($"Android {Microsoft.Maui.Devices.DeviceInfo.VersionString} (API level {OsBuildVersion})");
    /// <summary>
    /// Language and country joined by an underscore, e.g. en_US.
    /// </summary>
    public string CurrentLocale => $"{Java.Util.Locale.Default.Language}_{Java.Util.Locale.Default.Country}";
    public string CurrentLanguage => Java.Util.Locale.Default.Language;
    public string CurrentCountry => Java.Util.Locale.Default.Country;
    public string ExternalStoragePath => Android.App.Application.Context.GetExternalFilesDir(null).Path;
    public string PublicImagesFolder => Android.App.Application.Context.GetExternalFilesDir("Pictures").Path;
    public string DeviceHttpUserAgent => Android.Webkit.WebSettings.GetDefaultUserAgent(MauiMainApplication.CurrentActivity);

    public virtual long AvailableStorageSpace
    {
        get
        {
            using var statFs = new Android.OS.StatFs(ExternalStoragePath);
            // Free bytes on the app's external files volume, computed as free blocks times block
            // size, e.g. 1000 blocks of 4096 bytes give 4,096,000.
            return statFs.AvailableBlocksLong * statFs.BlockSizeLong;
        }
    }

    public int PortraitMode => 1;
    public int LandscapeMode => 2;
    public Version AppVersion => Microsoft.Maui.ApplicationModel.AppInfo.Version;
    public string AppVersionCode => Microsoft.Maui.ApplicationModel.AppInfo.BuildString;

    public string GetDatabasePath(string database)
    {
        return Android.App.Application.Context.GetDatabasePath(database)?.AbsolutePath;
    }
}
