/*
 * Looks up the localized text for a string key.
 */
namespace Nfield.Capi.Client.Core.Localization
{
    public interface ILocalizer
    {
        string GetLocalizedString(string keyValue);
    }
}
