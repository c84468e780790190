/*
 * Contract for checking whether the GPS and network location providers are enabled and whether GPS
 * is available.
 */
namespace Nfield.Capi.Client.Core.Providers
{
    public interface ILocationProvider
    {
        bool IsGpsProviderEnabled();

        bool IsNetworkProviderEnabled();

        bool IsGpsAvailable();
    }
}
