/*
 * Exposes the device's current Android locale and available storage space.
 */
namespace Nfield.Capi.Client.Core.Android
{
    public interface IAndroidDeviceSettings
    {
        string CurrentAndroidDeviceLocale
        {
            get;
        }

        long AvailableStorageSpace
        {
            get;
        }
    }
}
