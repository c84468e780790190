/*
 * Returns the localized string for a key.
 */
namespace Nfield.Capi.Client.Core.Localization
{
    public interface ILocalizer
    {
        string GetLocalizedString(string keyValue);
    }
}
