/*
 * Runs an action over each item of a list with Parallel.ForEach, capping concurrency by the
 * EnhancedSyncing setting. GetParallelOptions turns that setting into a degree and attaches the
 * token of a cancellation source that the handler owns and disposes. "high" and "medium" pick the
 * two given values, and anything else runs serially. The Execute overloads funnel into one method
 * that runs the loop, logs the result under a caller label, and throws CapiSyncFailedException
 * when the loop does not run to completion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.Threading;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Threading
{
    [Binding(typeof(IParallelHandler))]
    internal sealed class ParallelHandler : DisposableObject, IParallelHandler
    {
        private readonly CancellationTokenSource _cts;
        private readonly IApplicationSettings _applicationSettings;
        private readonly ILogger _log;

        public ParallelHandler(IApplicationSettings applicationSettings, ILogger log)
        {
            Ensure.ArgumentNotNull(applicationSettings, "applicationSettings");
            Ensure.ArgumentNotNull(log, "log");

            _applicationSettings = applicationSettings;
            _log = log.ForContext(this.GetType());
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Uses defaults of 20 for "high" and 10 for "medium"; any other setting value gives 1.
        /// </summary>
        public ParallelOptions GetParallelOptions()
        {
            return GetParallelOptions(20, 10);
        }

        public ParallelOptions GetParallelOptions(int highParallelismDegree, int mediumParallelismDegree)
        {
            var parallelismDegree = GetParallelismDegree(highParallelismDegree, mediumParallelismDegree);
            var validParallelismDegree = GetValidParallelismDegree(parallelismDegree);
            return new ParallelOptions
            {
                CancellationToken = _cts.Token,
                MaxDegreeOfParallelism = validParallelismDegree
            };
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "High", an empty value or null falls to 1 and
        /// items run one at a time.
        /// </summary>
        private int GetParallelismDegree(int highParallelismDegree, int mediumParallelismDegree)
        {
            switch (_applicationSettings.EnhancedSyncing)
            {
                case "high":
                    return highParallelismDegree;
                case "medium":
                    return mediumParallelismDegree;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// ParallelOptions accepts -1, meaning no limit, or a positive count; any other value
        /// becomes -1. For example, a caller passing 0 or -5 gets an uncapped loop rather than an
        /// exception.
        /// </summary>
        private static int GetValidParallelismDegree(int parallelismDegree)
        {
            if (parallelismDegree == -1 || parallelismDegree > 0)
            {
                return parallelismDegree;
            }
            return -1;
        }

        /// <summary>
        /// Builds the label "file][member" from the last segment of the source path, splitting on
        /// both slash kinds so Windows and Unix paths both work. For example,
        /// "C:\src\Sync\Upload.cs" with member "Run" gives "Upload][Run", and a null or empty path
        /// gives "][Run".
        /// </summary>
        public void Execute<T>(IList<T> collection, Action<T> action, string sourceFilePath = "", string memberName = "") where T : class
        {
            if (sourceFilePath == null)
            {
                sourceFilePath = string.Empty;
            }
            var sourceFileParts = sourceFilePath.Split(new[] { '\\', '/' });
            var invoker = string.Join("][", Path.GetFileNameWithoutExtension(sourceFileParts[sourceFileParts.Length - 1]), memberName);
            Execute(collection, action, invoker, GetParallelOptions());
        }

        public void Execute<T>(IList<T> collection, Action<T> action, ParallelOptions parallelOptions) where T : class
        {
            Execute(collection, action, string.Empty, parallelOptions);
        }

        public void Execute<T>(IList<T> collection, Action<T> action, string invoker, ParallelOptions parallelOptions) where T : class
        {
            // When action is null, each item that is itself an Action is invoked instead, and
            // other items are passed over.
            var loopResult = Parallel.ForEach(collection, parallelOptions, (item, loopState) =>
            {
                if (action != null)
                {
                    InvokeAction(action, item);
                }
                else
                {
                    (item as Action)?.Invoke();
                }

                // Once any iteration has faulted or asked the loop to end, Stop keeps new
                // iterations from starting.
                if (loopState.ShouldExitCurrentIteration || loopState.IsExceptional)
                {
                    loopState.Stop();
                }
            });

            // IsCompleted is false when the loop was stopped or broken early; that case is logged
            // and turned into CapiSyncFailedException, with the invoker label in its message.
            if (loopResult.IsCompleted)
            {
                _log.WithCustomProperty("Invoker", invoker).WithCustomProperty("ItemType", typeof(T).Name).Verbose("Parallel execution for item COMPLETED.");
            }
            else
            {
                var message = FormattableString.Invariant($"[{invoker}] Parallel execution for item of type {typeof(T).Name} encountered LOOP ERROR.");
                _log.WithCustomProperty("Invoker", invoker).WithCustomProperty("ItemType", typeof(T).Name).Error("Parallel execution for item encountered LOOP ERROR.");
                throw new CapiSyncFailedException(message);
            }
        }

        private static void InvokeAction<T>(Action<T> action, T item) where T : class
        {
            action.Invoke(item);
        }

        /// <summary>
        /// Only the cancellation source needs releasing, and only on the disposing path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cts.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
