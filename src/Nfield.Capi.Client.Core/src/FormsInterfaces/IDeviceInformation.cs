/*
 * AppDistribution names two distribution targets. IDeviceInformation exposes the app version and
 * device and display details; the display values are strings, and DisplayDpi is a method.
 */
namespace Nfield.Capi.Client.Core.FormsInterfaces
{
    public enum AppDistribution
    {
        Global,
        China
    }

    public interface IDeviceInformation
    {
        IEnvironmentInfo EnvironmentInfo { get; }

        /// <summary>
        /// AuthenticationHandler sends AppVersionName as the client version at server sign-in.
        /// </summary>
        string AppVersionName { get; }

        int AppVersionCode { get; }

        string DeviceName { get; }

        string OsVersionName { get; }

        string Manufacturer { get; }

        string DeviceModel { get; }

        string DisplayOrientation { get; }

        string DisplayHeight { get; }

        string DisplayWidth { get; }

        string DisplayDensity { get; }

        string DisplayDpi();
    }
}
