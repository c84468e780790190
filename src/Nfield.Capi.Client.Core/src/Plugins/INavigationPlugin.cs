/*
 * Navigates to a location given as a string.
 */
namespace Nfield.Capi.Client.Core.Plugins
{
    public interface INavigationPlugin
    {
        void NavigateTo(string location);
    }
}
