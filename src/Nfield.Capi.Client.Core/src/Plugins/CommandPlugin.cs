/*
 * Delivers a command's result to the UI together with the callback id it belongs to, through the
 * SendToUi method of the shared plugin base.
 */
using System.Diagnostics.CodeAnalysis;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.ClientData;
using TordeRia.DependencyInjection;
using TordeRia.Json;

namespace Nfield.Capi.Client.Core.Plugins
{
    [Binding(typeof(ICommandPlugin))]
    internal sealed class CommandPlugin : PluginBase, ICommandPlugin
    {
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "called by dependency resolver")]
        public CommandPlugin(ICommandCallbackResultsManager commandCallbackResultsManager,
                             IJsonConverter jsonConverter)
            : base(commandCallbackResultsManager, jsonConverter)
        {
        }

        public void SetResult(CommandResult result, string callbackId)
        {
            // The anonymous object takes its property names, result and callbackId, from the
            // variable names, so renaming these parameters changes what the UI receives.
            SendToUi(new { result, callbackId });
        }
    }
}
