/*
 * Reports a connection only when Xamarin.Essentials sees full internet access; local-only or
 * constrained access counts as unavailable.
 */
using Nfield.Capi.Client.Core.Communication;
using TordeRia.DependencyInjection;
using Xamarin.Essentials;

namespace Nfield.Capi.Client.Core.Communication
{
    [Binding(typeof(INetworkManager), Behavior = BindingBehavior.Singleton)]
    public class NetworkManager : INetworkManager
    {
        public bool IsConnectionAvailable => Connectivity.NetworkAccess == NetworkAccess.Internet;
    }
}
