/*
 * Reports app version, device and display facts through Xamarin.Essentials. Each value is read
 * live on every property access, and display numbers are formatted as invariant strings.
 * DisplayDpi turns the density into a coarse label, and ToString gives a one-line summary. The
 * summary takes its OS version from the injected environment info, which the singleton binding
 * supplies once.
 */
using System;
using System.Globalization;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia;
using TordeRia.DependencyInjection;
using Xamarin.Essentials;

namespace Nfield.Capi.Client.Forms.Core
{
    [Binding(typeof(IDeviceInformation), Behavior = BindingBehavior.Singleton)]
    public class DeviceInformation : IDeviceInformation
    {
        public DeviceInformation(IEnvironmentInfo environmentInfo) : base()
        {
            Ensure.ArgumentNotNull(environmentInfo, nameof(environmentInfo));
            EnvironmentInfo = environmentInfo;
        }

        public IEnvironmentInfo EnvironmentInfo { get; }

        public string AppVersionName => VersionTracking.CurrentVersion;

        /// <summary>
        /// Throws FormatException when the current build string is not a plain integer; for
        /// example, "580" gives 580.
        /// </summary>
        public int AppVersionCode => int.Parse(VersionTracking.CurrentBuild, CultureInfo.InvariantCulture);

        public string DeviceName => DeviceInfo.Name;

        public string Manufacturer => DeviceInfo.Manufacturer;

        public string OsVersionName => DeviceInfo.VersionString;

        public string DeviceModel => DeviceInfo.Model;

        public string DisplayOrientation => DeviceDisplay.MainDisplayInfo.Orientation.ToString();

        /// <summary>
        /// Height and width are the main display's pixel counts, formatted invariantly so any
        /// decimal part uses a dot.
        /// </summary>
        public string DisplayHeight => DeviceDisplay.MainDisplayInfo.Height.ToString(CultureInfo.InvariantCulture);

        public string DisplayWidth => DeviceDisplay.MainDisplayInfo.Width.ToString(CultureInfo.InvariantCulture);

        public string DisplayDensity => DeviceDisplay.MainDisplayInfo.Density.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Checks thresholds from highest to lowest, and the first match wins. For example, density
        /// 2.625 fails the 4 and 3 checks and passes 2, so it returns "xHight". Anything below 1
        /// falls through to "low".
        /// </summary>
        public string DisplayDpi()
        {
            var density = DeviceDisplay.MainDisplayInfo.Density;
            if (density >= (4 * 1.0)) return "xxxHight";
            if (density >= (3 * 1.0)) return "xxHight";
            if (density >= (2 * 1.0)) return "xHight";
            if (density >= (1.5 * 1.0)) return "Hight";
            if (density >= (1 * 1.0)) return "medium";
            return "low";
        }

        /// <summary>
        /// Uses EnvironmentInfo.OperatingSystemVersion, not OsVersionName, for the OS part of the
        /// summary.
        /// </summary>
        public override string ToString()
            => FormattableString.Invariant($"Version: {AppVersionName}, Device Name: {DeviceName}, Manufacturer: {Manufacturer}, OS: {EnvironmentInfo.OperatingSystemVersion}");
    }
}
