/*
 * Switches the Android window soft-input adjustment of the running Xamarin.Forms application
 * between Resize, Pan and Unspecified, and reads the current mode back. Every method goes through
 * Application.Current's Android platform configuration, so an application instance must exist
 * before any of them is called.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace Nfield.Capi.Client.Forms.Views
{
    public static class WindowSoftInputModeAdjustManager
    {
        public static void SetResize()
        {
            var element = Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>();
            element.UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
        }

        public static void SetPan()
        {
            var element = Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>();
            element.UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
        }

        public static void SetUnspecified()
        {
            var element = Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>();
            element.UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Unspecified);
        }

        public static WindowSoftInputModeAdjust Get()
        {
            return Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().GetWindowSoftInputModeAdjust();
        }
    }
}
