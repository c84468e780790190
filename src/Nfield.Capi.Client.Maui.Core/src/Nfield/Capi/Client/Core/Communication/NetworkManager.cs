/*
 * Reports a connection as available only when MAUI reports full Internet access, not local-only or
 * limited access.
 */
using Microsoft.Maui.Networking;
using TordeRia.DependencyInjection;
using TordeRia.Utilities;

namespace Nfield.Capi.Client.Core.Communication;

[Binding(typeof(INetworkManager), Behavior = BindingBehavior.Singleton)]
public class NetworkManager : INetworkManager
{
    public bool IsConnectionAvailable => Connectivity.NetworkAccess == NetworkAccess.Internet;
}
