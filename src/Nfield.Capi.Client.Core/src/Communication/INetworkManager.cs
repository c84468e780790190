/*
 * Reports through one read-only property whether a network connection is available.
 */
namespace Nfield.Capi.Client.Core.Communication
{
    public interface INetworkManager
    {
        bool IsConnectionAvailable { get; }
    }
}
