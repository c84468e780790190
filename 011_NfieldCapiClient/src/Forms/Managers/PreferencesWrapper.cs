/*
 * Passes bool and string reads and writes straight to Xamarin.Essentials Preferences behind an
 * injectable interface, so SettingsManager depends on the interface rather than the static API.
 * The given default comes back for absent keys.
 */
using TordeRia.DependencyInjection;
using Xamarin.Essentials;

namespace Nfield.Capi.Client.Forms.Managers
{
    [Binding(typeof(IPreferencesWrapper), Behavior = BindingBehavior.Singleton)]
    public class PreferencesWrapper : IPreferencesWrapper
    {
        public bool Get(string key, bool defaultValue)
            => Preferences.Get(key, defaultValue);

        public string Get(string key, string defaultValue)
            => Preferences.Get(key, defaultValue);

        public void Set(string key, string value)
            => Preferences.Set(key, value);

        public void Set(string key, bool value)
            => Preferences.Set(key, value);
    }
}
