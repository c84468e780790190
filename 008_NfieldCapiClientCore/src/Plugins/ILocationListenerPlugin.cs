/*
 * Contract for pushing a location fix, its accuracy, provider name and provider-enabled flags to
 * the UI.
 */
namespace Nfield.Capi.Client.Core.Plugins
{
    public interface ILocationListenerPlugin
    {
        void NotifyUiLocationChanged(double latitude, double longitude, float accuracy, string provider, bool isGpsEnabled, bool isNetworkEnabled);
    }
}
