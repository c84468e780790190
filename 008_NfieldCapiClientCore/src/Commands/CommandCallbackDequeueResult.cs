/*
 * Carries the outcome of taking a callback from a command callback queue: a status, plus the
 * callback lines when one was taken. CreateEmptyResult gives the QueueEmpty status with a null
 * callback.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System.Collections.Generic;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "compare is not used")]
    public struct CommandCallbackDequeueResult
    {
        internal CallbackDequeueStatus DequeueStatus { get; private set; }

        /// <summary>
        /// Null when the queue was empty, as set by the single-argument constructor.
        /// </summary>
        public IEnumerable<string> Callback { get; private set; }

        /// <summary>
        /// Initializes <see cref="CommandCallbackDequeueResult"/>.
        /// </summary>
        /// <param name="dequeueStatus">Command callback dequeue status.</param>
        /// <param name="callback">Command callback</param>
        internal CommandCallbackDequeueResult(CallbackDequeueStatus dequeueStatus, IEnumerable<string> callback)
            : this()
        {
            // The constructor chains to this() so the struct's fields are assigned before the
            // auto-property setters run.
            this.DequeueStatus = dequeueStatus;
            this.Callback = callback;
        }

        /// <summary>
        /// Initializes <see cref="CommandCallbackDequeueResult"/>.
        /// </summary>
        /// <param name="dequeueStatus">Command callback dequeue status.</param>
        internal CommandCallbackDequeueResult(CallbackDequeueStatus dequeueStatus)
            : this(dequeueStatus, null)
        { }

        public static CommandCallbackDequeueResult CreateEmptyResult()
        {
            return new CommandCallbackDequeueResult(CallbackDequeueStatus.QueueEmpty);
        }

        /// <summary>
        /// Success means a callback was taken; QueueEmpty means there was none.
        /// </summary>
        internal enum CallbackDequeueStatus
        {
            Success,
            QueueEmpty
        }
    }
}
