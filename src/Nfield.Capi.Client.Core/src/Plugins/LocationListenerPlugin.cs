/*
 * Reports each location update to the UI as one object holding latitude, longitude, accuracy and
 * whether geolocation is enabled, sent through the plugin base.
 */
using Nfield.Capi.Client.Core.Commands;
using TordeRia.DependencyInjection;
using TordeRia.Json;

namespace Nfield.Capi.Client.Core.Plugins
{
    [Binding(typeof(ILocationListenerPlugin))]
    internal class LocationListenerPlugin: PluginBase, ILocationListenerPlugin
    {
        public LocationListenerPlugin(ICommandCallbackResultsManager commandCallbackResultsManager,
                                      IJsonConverter jsonConverter)
            : base(commandCallbackResultsManager, jsonConverter)
        {
        }

        public void NotifyUiLocationChanged(double latitude,
                                            double longitude,
                                            float accuracy,
                                            bool isGeolocationEnabled)
        {
            // The values are sent as given, with no range check, and the parameter names become
            // the property names.
            SendToUi(new
                         {
                             latitude,
                             longitude,
                             accuracy,
                             isGeolocationEnabled
                         });
        }
    }
}
