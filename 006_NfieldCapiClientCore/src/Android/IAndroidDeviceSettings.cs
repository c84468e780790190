/*
 * Exposes the Android device's current locale as one read-only string.
 */
namespace Nfield.Capi.Client.Core.Android
{
    public interface IAndroidDeviceSettings
    {
        string CurrentAndroidDeviceLocale { get; }
    }
}
