/*
 * Immutable value describing one dequeue attempt: a status, plus the batch of callback strings
 * taken from the queue, or null when the queue was empty.
 */
using System;
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Commands
{
    public struct CommandCallbackDequeueResult
    {     
        // EN: simple factory method to create empty callback result.
        public static CommandCallbackDequeueResult CreateEmptyResult()
        {
             return new CommandCallbackDequeueResult(CallbackDequeueStatus.QueueEmpty);
        }

        // EN: CallBack result
        public IEnumerable<String> Callback { get; private set; }

        // EN: Call result status
        public CallbackDequeueStatus DequeueStatus { get; private set; }

        /// <summary>
        /// The call to this() assigns every field of the struct first, which lets the constructor
        /// body set the auto-properties.
        /// </summary>
        internal CommandCallbackDequeueResult(CallbackDequeueStatus dequeueStatus, IEnumerable<string> callback) :this()
        {
            DequeueStatus = dequeueStatus;
            Callback = callback;
        }

        /// <summary>
        /// Leaves Callback null, so callers must check DequeueStatus before they enumerate
        /// Callback.
        /// </summary>
        internal CommandCallbackDequeueResult(CallbackDequeueStatus dequeueStatus) : this(dequeueStatus, null)
        {
        }

        public enum CallbackDequeueStatus
        {
            Success,
            QueueEmpty
        }
    }
}
