/*
 * Forwards bool and string reads and writes to MAUI Preferences so that callers can use the
 * IPreferencesWrapper interface instead of the static API.
 */
using TordeRia.DependencyInjection;
using IO = Microsoft.Maui.Storage.Preferences;

namespace Nfield.Capi.Client.Maui.Managers;

[Binding(typeof(IPreferencesWrapper), Behavior = BindingBehavior.Singleton)]
public class PreferencesWrapper : IPreferencesWrapper
{
    public bool Get(string key, bool defaultValue) => IO.Get(key, defaultValue);

    public string Get(string key, string defaultValue) => IO.Get(key, defaultValue);

    public void Set(string key, string value) => IO.Set(key, value);

    public void Set(string key, bool value) => IO.Set(key, value);
}
