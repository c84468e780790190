/*
 * Exposes the sync plugin currently in use through a read-only property.
 */
namespace Nfield.Capi.Client.Core.Plugins
{
    public interface ISyncPluginProvider
    {
        ISyncPlugin CurrentSyncPlugin { get; }
    }
}
