/*
 * Holds the current ISyncPlugin, which callers may replace.
 */
using Nfield.Capi.Client.Core.Plugins;

namespace Nfield.Capi.Client.Core.Plugins
{
    public interface ISyncPluginProvider
    {
        ISyncPlugin CurrentSyncPlugin { get; set; }
    }
}
