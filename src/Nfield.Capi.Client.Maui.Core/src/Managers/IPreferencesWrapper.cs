/*
 * Declares keyed storage of string and boolean preferences, with reads falling back to a supplied
 * default.
 */
namespace Nfield.Capi.Client.Maui.Managers
{
    public interface IPreferencesWrapper
    {
        void Set(string key, string value);

        void Set(string key, bool value);

        bool Get(string key, bool defaultValue);

        string Get(string key, string defaultValue);
    }
}
