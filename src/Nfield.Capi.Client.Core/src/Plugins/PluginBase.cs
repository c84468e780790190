/*
 * Base for plugins that push messages to the UI. SendToUi wraps a payload with the plugin's
 * runtime class name and a stop flag, serializes it to JSON, and queues it with the callback
 * results manager for the UI to collect.
 */
namespace Nfield.Capi.Client.Core.Plugins
{
    using System.Diagnostics.CodeAnalysis;

    using Nfield.Capi.Client.Core.Commands;

    using TordeRia.Json;
    using TordeRia.Logging;

    internal abstract class PluginBase
    {
        private readonly ICommandCallbackResultsManager _commandCallbackResultsManager;
        private readonly IJsonConverter _jsonConverter;

        [SuppressMessage(
            "Microsoft.Performance",
            "CA1811:AvoidUncalledPrivateCode")]
        protected PluginBase(ICommandCallbackResultsManager commandCallbackResultsManager, IJsonConverter jsonConverter)
        {
            this._commandCallbackResultsManager = commandCallbackResultsManager;
            this._jsonConverter = jsonConverter;
        }

        private string PluginName
        {
            get
            {
                // This is the runtime type name, so each subclass reports under its own class
                // name, for example SyncPlugin.
                return this.GetType().Name;
            }
        }

        /// <summary>
        /// Subclasses override this to send true in the stop flag; the base always sends false.
        /// </summary>
        protected virtual bool StopPollingAfterMessageIsSentToUi
        {
            get
            {
                return false;
            }
        }

        protected void SendToUi(object data)
        {
            // The anonymous object has the properties from, stop and data, with the caller's
            // payload nested under data.
            var callbackData = new
                {
                    from = this.PluginName,
                    stop = this.StopPollingAfterMessageIsSentToUi,
                    data
                };

            var json = this._jsonConverter.SerializeObject(callbackData);
            this._commandCallbackResultsManager.EnqueueCallback(json);
        }
    }
}
