/*
 * Returns the device's default Java locale as a string through IAndroidDeviceSettings, and is
 * registered as one shared instance.
 */
using TordeRia.DependencyInjection;
using Java.Util;
using Nfield.Capi.Client.Core.Android;

namespace Nfield.Capi.Client {
    [Binding(typeof(IAndroidDeviceSettings), Behavior = BindingBehavior.Singleton)]
    public class AndroidDeviceSettings : IAndroidDeviceSettings {
        public string CurrentAndroidDeviceLocale {
            get { return Locale.Default.ToString(); }
        }
    }
}
