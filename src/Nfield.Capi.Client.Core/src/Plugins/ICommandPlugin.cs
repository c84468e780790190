/*
 * Delivers a CommandResult to the caller identified by callbackId.
 */
using Nfield.Capi.Client.Core.Commands;

namespace Nfield.Capi.Client.Core.Plugins
{
    public interface ICommandPlugin
    {
        void SetResult(CommandResult result, string callbackId);
    }
}
