/*
 * Contract for navigating to a location given as a single string.
 */
namespace Nfield.Capi.Client.Core.Plugins
{
    public interface INavigationPlugin
    {
        void NavigateTo(string location);
    }
}
