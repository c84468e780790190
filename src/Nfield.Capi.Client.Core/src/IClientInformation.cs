/*
 * Read-only device facts: app version, device name, manufacturer, OS version and device id.
 */
namespace Nfield.Capi.Client.Core
{
    public interface IClientInformation
    {
        string Version { get; }
        string DeviceName { get; }
        string Manufacturer { get; }
        string OperatingSystemVersion { get; }
        string DeviceId { get; }
    }
}
