/*
 * Buffers callback messages in a first-in, first-out queue. EnqueueCallback appends one message,
 * and DequeueCallback removes one message or a batch and wraps it in a
 * CommandCallbackDequeueResult. Both operations take the same lock, so concurrent callers never
 * interleave inside the queue.
 */
using System.Collections.Generic;
using TordeRia;
using Nfield.Capi.Client.Core.Extensions;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [Binding(typeof(ICommandCallbackResultsManager), Behavior = BindingBehavior.Shared)]
    internal class CommandCallbackResultsManager : ICommandCallbackResultsManager
    {
        // EN: Logging
        private readonly ILogger _log;

        /// <summary>
        /// Only touched while holding _syncRoot, because Queue&lt;T&gt; itself does no locking.
        /// </summary>
        private readonly Queue<string> _callbackResults;

        // EN: syncRoot guards the enqueue and dequeue operations on the callback queue.
        private readonly object _syncRoot = new object();

        public CommandCallbackResultsManager(ILogger log)
        {
            Ensure.ArgumentNotNull(log, "log");

            _log = log.ForContext(GetType());
            _callbackResults = new Queue<string>();
        }


        public void EnqueueCallback(string callbackMessage)
        {
            // This first log entry is written outside the lock, so it can appear before the
            // message is actually queued.
            _log.WithCustomProperty("callbackMessage", callbackMessage).Debug("Enqueue callback called for callback message");
            lock (_syncRoot)
            {
                _callbackResults.Enqueue(callbackMessage);
                _log.WithCustomProperty("callbackMessage", callbackMessage).Debug("Enqueued callback message");
            }
        }

        public CommandCallbackDequeueResult DequeueCallback()
        {
            lock (_syncRoot)
            {
                // An empty queue returns the shared empty result with a null Callback instead of
                // throwing.
                if (_callbackResults.Count > 0)
                {
                    _log.WithCustomProperty("CallbackResultCount", _callbackResults.Count).Debug("Dequeuing callback result (inside lock). Callback result available");
                    // At 100 or fewer queued messages only the oldest single message is returned,
                    // and above 100 the Dequeue(100) extension is used. For example, with 40
                    // queued one message comes back and 39 remain, while with 150 queued the batch
                    // call is taken.
                    IEnumerable<string> returnCallbacks = _callbackResults.Count <= 100
                        ? new[] {_callbackResults.Dequeue()}
                        : _callbackResults.Dequeue(100);
                    return new CommandCallbackDequeueResult(CommandCallbackDequeueResult.CallbackDequeueStatus.Success, returnCallbacks);
                }
                return CommandCallbackDequeueResult.CreateEmptyResult();
            }
        }
    }
}
