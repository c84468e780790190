/*
 * Reports the app version, device name, manufacturer, OS version and Android ID for
 * IClientInformation, reading each from Android on every access. ToString joins all five into one
 * invariant-culture line.
 */
using System.Globalization;
using Android.App;
using Android.OS;
using TordeRia;
using TordeRia.DependencyInjection;
using static Android.Provider.Settings.Secure;

namespace Nfield.Capi.Client.Core
{
    [Binding(typeof(IClientInformation))]
    internal class AndroidClientInformation : IClientInformation
    {
        public string Version => Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;
        public string DeviceName => Build.Device;
        public string Manufacturer => Build.Manufacturer;
        /// <summary>
        /// Build.VERSION.Sdk is the API level as a string, so this reads like "Android 13 (API
        /// level 33)".
        /// </summary>
        public string OperatingSystemVersion => "Android {0} (API level {1})".FormatInvariant(Build.VERSION.Release, Build.VERSION.Sdk);
        /// <summary>
        /// Read from the secure settings provider as the ANDROID_ID value, not from the app's own
        /// preferences.
        /// </summary>
        public string DeviceId => GetString(Application.Context.ContentResolver, AndroidId);

        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "Version: {0}, Device Name: {1}, Manufacturer: {2}, OS: {3}, Device ID: {4}",
                Version,
                DeviceName,
                Manufacturer,
                OperatingSystemVersion,
                DeviceId
            );
        }
    }
}
