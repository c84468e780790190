/*
 * Tells the UI which location to show by sending it an object with one location property through
 * the plugin base; NavigationProvider builds that location first.
 */
using System.Diagnostics.CodeAnalysis;
using Nfield.Capi.Client.Core.Commands;
using TordeRia.DependencyInjection;
using TordeRia.Json;

namespace Nfield.Capi.Client.Core.Plugins
{
    [Binding(typeof(INavigationPlugin))]
    internal sealed class NavigationPlugin : PluginBase, INavigationPlugin
    {
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "called by dependency resolver")]
        public NavigationPlugin(ICommandCallbackResultsManager commandCallbackResultsManager,
                                IJsonConverter jsonConverter)
            : base(commandCallbackResultsManager, jsonConverter)
        {
        }

        /// <summary>
        /// The base class gets true here, where DialogPlugin gives it false.
        /// </summary>
        protected override bool StopPollingAfterMessageIsSentToUi
        {
            get { return true; }
        }

        public void NavigateTo(string location)
        {
            SendToUi(new { location });
        }
    }
}
