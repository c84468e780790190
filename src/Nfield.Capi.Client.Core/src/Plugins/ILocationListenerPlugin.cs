/*
 * Pushes a location fix, its accuracy and the geolocation-enabled flag to the UI.
 */
namespace Nfield.Capi.Client.Core.Plugins
{
    public interface ILocationListenerPlugin
    {
        void NotifyUiLocationChanged(double latitude, double longitude, float accuracy, bool isGeolocationEnabled);
    }
}
