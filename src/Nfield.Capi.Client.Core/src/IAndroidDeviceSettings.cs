/*
 * Read-only device details: the current locale string and the available storage space.
 */
namespace Nfield.Capi.Client.Core
{
    public interface IAndroidDeviceSettings
    {
        string CurrentAndroidDeviceLocale { get; }
        long AvailableStorageSpace { get; }
    }
}
