/*
 * Answers whether the GPS and network location providers are enabled and whether a GPS provider
 * exists, asking the system LocationManager anew on each call.
 */
using Android.App;
using Android.Locations;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Providers;

using static Android.Content.Context;
using static Android.Locations.LocationManager;

namespace Nfield.Capi.Client.Core
{
    [Binding(typeof(ILocationProvider), Behavior = BindingBehavior.Shared)]
    public class AndroidLocationService : ILocationProvider
    {
        public bool IsGpsProviderEnabled()
        {
            LocationManager locationManager = (LocationManager)Application.Context.GetSystemService(LocationService);
            return locationManager.IsProviderEnabled(GpsProvider);
        }

        public bool IsNetworkProviderEnabled()
        {
            LocationManager locationManager = (LocationManager)Application.Context.GetSystemService(LocationService);
            return locationManager.IsProviderEnabled(NetworkProvider);
        }

        public bool IsGpsAvailable()
        {
            LocationManager locationManager = (LocationManager)Application.Context.GetSystemService(LocationService);
            // Checks only that a GPS provider exists, whether or not the user has it switched on.
            return locationManager.GetProvider(GpsProvider) != null;
        }
    }
}
