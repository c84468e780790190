/*
 * Passes a script string to the UI through the plugin base, wrapped in an anonymous object whose
 * only property is named script after the parameter; what the UI does with it is left to the
 * receiving side.
 */
using System.Diagnostics.CodeAnalysis;
using Nfield.Capi.Client.Core.Commands;
using TordeRia.DependencyInjection;
using TordeRia.Json;

namespace Nfield.Capi.Client.Core.Plugins
{
    [Binding(typeof(IEvaluatePlugin))]
    internal class EvalPlugin : PluginBase, IEvaluatePlugin
    {
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "called by dependency resolver")]
        public EvalPlugin(ICommandCallbackResultsManager commandCallbackResultsManager,
                          IJsonConverter jsonConverter)
            : base(commandCallbackResultsManager, jsonConverter)
        {
        }

        public void ExecuteScript(string script)
        {
            SendToUi(new { script });
        }
    }
}
