/*
 * Read-only device and environment facts: brand, OS, locale, storage paths and free space, user
 * agent, orientation mode codes and the app Version.
 */
namespace Nfield.Capi.Client.Core.FormsInterfaces
{
    using System;

    public interface IEnvironmentInfo
    {
        string DeviceBrand { get; }

        string DeviceProductName { get; }

        int OsBuildVersion { get; }

        string OperatingSystemVersion { get; }

        string CurrentLocale { get; }

        string CurrentLanguage { get; }

        string CurrentCountry { get; }

        string ExternalStoragePath { get; }

        string PublicImagesFolder { get; }

        string DeviceHttpUserAgent { get; }

        long AvailableStorageSpace { get; }

        string GetDatabasePath(string database);

        /// <summary>
        /// PortraitMode and LandscapeMode are plain ints whose values come from the platform
        /// implementation.
        /// </summary>
        int PortraitMode { get; }

        int LandscapeMode { get; }

        Version AppVersion { get; }
    }
}
