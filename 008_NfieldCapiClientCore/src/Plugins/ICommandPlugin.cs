/*
 * Contract for delivering a CommandResult to the caller identified by a callback id.
 */
using Nfield.Capi.Client.Core.Commands;

namespace Nfield.Capi.Client.Core.Plugins
{
    public interface ICommandPlugin
    {
        void SetResult(CommandResult result, string callbackId);
    }
}
