/*
 * Reads app version, device and display facts from the MAUI static APIs (VersionTracking,
 * DeviceInfo, DeviceDisplay) and exposes them through IDeviceInformation. Every property is
 * expression-bodied, so each read queries the platform again and nothing is cached; display
 * orientation or size can change between two reads. Numeric display values are formatted with the
 * invariant culture so the decimal separator is always a dot. DisplayDpi turns the main display's
 * density into a named size bucket. ToString builds a one-line summary and takes the OS version
 * from the injected IEnvironmentInfo rather than from DeviceInfo.
 */
using System;
using System.Globalization;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Serilog;

namespace Nfield.Capi.Client.Maui.Core;

[Binding(typeof(IDeviceInformation), Behavior = BindingBehavior.Singleton)]
public class DeviceInformation : IDeviceInformation
{
    public DeviceInformation(IEnvironmentInfo environmentInfo)
    {
        TordeRia.Ensure.ArgumentNotNull(environmentInfo, nameof(environmentInfo));

        EnvironmentInfo = environmentInfo;
    }

    public IEnvironmentInfo EnvironmentInfo { get; }

    public string AppVersionName => VersionTracking.CurrentVersion;

    /// <summary>
    /// CurrentBuild must be integer text; anything else makes int.Parse throw on every read of this
    /// property.
    /// </summary>
    public int AppVersionCode => int.Parse(VersionTracking.CurrentBuild, CultureInfo.InvariantCulture);

    public string DeviceName => DeviceInfo.Name;

    public string Manufacturer => DeviceInfo.Manufacturer;

    public string OsVersionName => DeviceInfo.VersionString;

    public string DeviceModel => DeviceInfo.Model;

    public string DisplayOrientation => DeviceDisplay.MainDisplayInfo.Orientation.ToString();

    public string DisplayHeight => DeviceDisplay.MainDisplayInfo.Height.ToString(CultureInfo.InvariantCulture);

    public string DisplayWidth => DeviceDisplay.MainDisplayInfo.Width.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// For example, a density of 2.625 becomes "2.625" on every device, never "2,625".
    /// </summary>
    public string DisplayDensity => DeviceDisplay.MainDisplayInfo.Density.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Thresholds are tested from highest to lowest, so a density lands in the first bucket whose
    /// lower bound it reaches: 2.625 fails 4 and 3 and passes 2, giving "xHight", and 1.5 gives
    /// "Hight". Any density below 1, including 0 or a negative value, falls through to "low".
    /// </summary>
    public string DisplayDpi()
    {
        double density = DeviceDisplay.MainDisplayInfo.Density;
        // From https://en.wikipedia.org/wiki/Dots_per_inch#/media/File:Dots_per_inch.svg
        // and http://en.wiktionary.org/wiki/Appendix:Names_of_pixel_sizes#One_density-independent_pixel.2Fpt
        if (density >= 4)
            return "xxxHight"; // 560 - 640 dpi: (4.0 - 4.6 ~ xxxhdpi)
        if (density >= 3)
            return "xxHight"; // 420 - 480 dpi: (3.0 - 3.4 ~ xxhdpi)
        if (density >= 2)
            return "xHight"; // 280 - 320 dpi: (2.0 - 2.3 ~ xhdpi)
        if (density >= 1.5)
            return "Hight"; // 210 - 240 dpi: (1.5 - 1.7 ~ hdpi)
        if (density >= 1)
            return "medium"; // 140 - 160 dpi: (1.0 - 1.1 ~ mdpi)

        return "low"; // 70 - 80 dpi: (0.5 - 0.6 ~ ldpi)
    }

    /// <summary>
    /// OS version comes from EnvironmentInfo rather than OsVersionName.
    /// </summary>
    public override string ToString() => FormattableString.Invariant($"Version: {AppVersionName}, Device Name: {DeviceName}, Manufacturer: {Manufacturer}, OS: {EnvironmentInfo.OperatingSystemVersion}");
}
