/*
 * Holds callback messages in a first-in, first-out queue that is shared across threads.
 * EnqueueCallback appends one message, and DequeueCallback takes messages from the front and wraps
 * them in a CommandCallbackDequeueResult. Both methods take the same lock, so a dequeue never sees
 * an enqueue that is only partly done.
 */
using TordeRia;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Plugins;
using Serilog;
using TordeRia.DependencyInjection;
using System.Collections.Generic;
using TordeRia.Logging;

namespace Nfield.Capi.Client.Core.Commands
{
    [Binding(typeof(ICommandCallbackResultsManager), Behavior = BindingBehavior.Singleton)]
    internal class CommandCallbackResultsManager : ICommandCallbackResultsManager
    {
        /// <summary>
        /// Guards _callbackResults, because Queue&lt;T&gt; is not thread-safe on its own.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly ILogger _log;

        /// <summary>
        /// Messages come out in the order they were enqueued.
        /// </summary>
        private readonly Queue<string> _callbackResults;

        public CommandCallbackResultsManager(ILogger log)
        {
            Ensure.ArgumentNotNull(log, "log");

            _log = log.ForContext(GetType());
            _callbackResults = new Queue<string>();
        }

        public void EnqueueCallback(string callbackMessage)
        {
            _log.WithCustomProperty("CallbackMessage", callbackMessage).Debug("Enqueue callback called for callback message");

            lock (_syncRoot)
            {
                _callbackResults.Enqueue(callbackMessage);
                _log.WithCustomProperty("CallbackMessage", callbackMessage).Debug("Enqueued callback message");
            }
        }

        public CommandCallbackDequeueResult DequeueCallback()
        {
            lock (_syncRoot)
            {
                if (_callbackResults.Count > 0)
                {
                    _log.WithCustomProperty("CallbackResultCount", _callbackResults.Count).Debug("Dequeuing callback result (inside lock). Callback result available");

                    // With 100 or fewer messages queued, one message is taken and returned as a
                    // one-element array (3 queued gives 1 returned and 2 left). Above 100, the
                    // Dequeue(100) extension from the Extensions namespace is used.
                    var callbackResult = _callbackResults.Count <= 100 ? new[] { _callbackResults.Dequeue() } : _callbackResults.Dequeue(100);
                    return new CommandCallbackDequeueResult(CommandCallbackDequeueResult.CallbackDequeueStatus.Success, callbackResult);
                }

                // An empty queue returns the empty result rather than letting Queue.Dequeue throw.
                return CommandCallbackDequeueResult.CreateEmptyResult();
            }
        }
    }
}
