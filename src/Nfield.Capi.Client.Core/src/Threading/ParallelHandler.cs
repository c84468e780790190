namespace Nfield.Capi.Client.Core.Threading
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Nfield.Capi.Client.Core.Communication;
    using Nfield.Capi.Client.Core.FormsInterfaces;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;

    using Serilog;

    /// <summary>
    /// Runs collections of work at a degree chosen by the sync mode setting.
    /// </summary>
    [Binding(typeof(IParallelHandler))]
    internal sealed class ParallelHandler : IParallelHandler
    {
        private readonly ISettingsManager _settingsManager;

        private readonly ILogger _log;

        public ParallelHandler(ISettingsManager settingsManager, ILogger log)
        {
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(log, nameof(log));

            this._settingsManager = settingsManager;
            this._log = log.ForContext(this.GetType());
        }

        public ParallelOptions GetParallelOptions(CancellationToken cancellationToken)
        {
            // Defaults: 20 in high mode, 10 in medium, otherwise 1.
            return this.GetParallelOptions(20, 10, cancellationToken);
        }

        public ParallelOptions GetParallelOptions(int highParallelismDegree, int mediumParallelismDegree, CancellationToken cancellationToken)
        {
            var parallelismDegree = this.GetParallelismDegree(highParallelismDegree, mediumParallelismDegree);
            var validParallelismDegree = GetValidParallelismDegree(parallelismDegree);
            var parallelOptions = new ParallelOptions
                                      {
                                          CancellationToken = cancellationToken,
                                          MaxDegreeOfParallelism = validParallelismDegree
                                      };
            return parallelOptions;
        }

        public void Execute<T>(IList<T> collection, Action<T> action, CancellationToken cancellationToken, string sourceFilePath = "", string memberName = "")
            where T : class
        {
            if (sourceFilePath == null)
            {
                sourceFilePath = string.Empty;
            }

            // Only the last path segment, without extension, is kept, e.g. "C:\src\Sync.cs" with
            // member "Run" gives "Sync;Run".
            var filePathSegments = sourceFilePath.Split('\\', '/');
            var invoker = FormattableString.Invariant($"{Path.GetFileNameWithoutExtension(filePathSegments[filePathSegments.Length - 1])};{memberName}");

            var parallelOptions = this.GetParallelOptions(cancellationToken);
            this.Execute(collection, action, invoker, parallelOptions);
        }

        public async Task ExecuteAsync<T>(IList<T> collection, Func<T, Task> functionToExecute, CancellationToken cancellationToken)
            where T : class
        {
            await this.ExecuteAsync(collection, functionToExecute, this.GetParallelOptions(cancellationToken).MaxDegreeOfParallelism, cancellationToken).ConfigureAwait(false);
        }

        public async Task ExecuteAsync<T>(IList<T> collection, Func<T, Task> functionToExecute, int degreeOfParallelism, CancellationToken cancellationToken)
            where T : class
        {
            // Any failure, including the aggregate of item errors, is rethrown as
            // CapiSyncFailedException.
            try
            {
                using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    var tasks = new List<Task>();
                    var exceptions = new List<Exception>();

                    // The semaphore caps running items at degreeOfParallelism; a value of 0 or
                    // less throws when the semaphore is created.
                    using (var throttler = new SemaphoreSlim(degreeOfParallelism))
                    {
                        foreach (var element in collection)
                        {
                            // Waits on the caller token, not the linked one, so an item failure
                            // does not stop the waiting here.
                            await throttler.WaitAsync(cancellationToken).ConfigureAwait(false);

                            tasks.Add(Task.Run(async () =>
                                {
                                    try
                                    {
                                        linkedCts.Token.ThrowIfCancellationRequested();

                                        await functionToExecute(element).ConfigureAwait(false);
                                    }
                                    catch (TaskCanceledException canceledException)
                                    {
                                        // Cancellations are recorded but do not cancel the
                                        // remaining items.
                                        exceptions.Add(canceledException);
                                    }
                                    catch (Exception exc)
                                    {
                                        // Any other failure cancels the linked token so items not
                                        // yet started throw on their first check.
                                        linkedCts.Cancel();
                                        exceptions.Add(exc);
                                    }
                                    finally
                                    {
                                        // Released in every case so the loop can never stall on a
                                        // failed item.
                                        throttler.Release();
                                    }
                                },
                                            CancellationToken.None));
                        }

                        // After an item failure the remaining tasks are not awaited; the collected
                        // exceptions are thrown instead.
                        if (!linkedCts.Token.IsCancellationRequested)
                        {
                            await Task.WhenAll(tasks).ConfigureAwait(false);
                        }
                    }

                    if (exceptions.Any())
                    {
                        // Reaching here means no items failed; empty input also completes and
                        // logs.
                        throw new AggregateException(exceptions);
                    }

                    this._log.WithCustomProperty("ItemType", typeof(T).Name).Information("Parallel execution for item COMPLETED.");
                }
            }
            catch (Exception ex)
            {
                var errorMessage = FormattableString.Invariant($"Parallel execution for item of type {typeof(T).Name} encountered LOOP ERROR: {ex}");
                this._log.WithCustomProperty("ItemType", typeof(T).Name).Error("Parallel execution for item encountered LOOP ERROR.");

                // Aggregates are flattened so nested item errors appear at one level.
                throw new CapiSyncFailedException(errorMessage, ex is AggregateException ? (ex as AggregateException).Flatten() : ex);
            }
        }

        public async Task ExecuteAsync(IList<Func<Task>> tasks, CancellationToken cancellationToken)
        {
            await this.ExecuteAsync(tasks, this.GetParallelOptions(cancellationToken).MaxDegreeOfParallelism, cancellationToken).ConfigureAwait(false);
        }
        
        public async Task ExecuteAsync(IList<Func<Task>> tasks, int degreeOfParallelism, CancellationToken cancellationToken)
        {
            try
            {
                using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    var taskCollection = new List<Task>();
                    var exceptions = new List<Exception>();

                    using (var throttler = new SemaphoreSlim(degreeOfParallelism))
                    {
                        foreach (var element in tasks)
                        {
                            await throttler.WaitAsync(cancellationToken).ConfigureAwait(false);

                            // element() is invoked here, so each function starts before its
                            // continuation runs.
                            var elementTask = element();

                            // Starts a task that was returned unstarted, since its continuation
                            // only runs once it has completed.
                            if (elementTask.Status == TaskStatus.Created)
                            {
                                elementTask.Start();
                            }

                            taskCollection.Add(elementTask.ContinueWith(
                                async (t, o) =>
                                {
                                    try
                                    {
                                        linkedCts.Token.ThrowIfCancellationRequested();

                                        await t.ConfigureAwait(false);
                                    }
                                    catch (TaskCanceledException canceledException)
                                    {
                                        exceptions.Add(canceledException);
                                    }
                                    catch (Exception exc)
                                    {
                                        linkedCts.Cancel();
                                        exceptions.Add(exc);
                                    }
                                    finally
                                    {
                                        throttler.Release();
                                    }
                                },
                                null,
                                CancellationToken.None,
                                TaskContinuationOptions.None,
                                TaskScheduler.Default));
                        }

                        if (!linkedCts.Token.IsCancellationRequested)
                        {
                            await Task.WhenAll(taskCollection).ConfigureAwait(false);
                        }
                    }

                    if (exceptions.Any())
                    {
                        throw new AggregateException(exceptions);
                    }

                    this._log.Debug($"Parallel execution for task COMPLETED: {taskCollection.Count} tasks");
                }
            }
            catch (Exception ex)
            {
                var errorMessage = FormattableString.Invariant($"Parallel execution for task encountered LOOP ERROR: {ex}");
                this._log.Error(errorMessage);

                throw new CapiSyncFailedException(errorMessage, ex is AggregateException ? (ex as AggregateException).Flatten() : ex);
            }
        }

        /// <summary>
        /// With a null action, items that are themselves Action delegates are invoked.
        /// </summary>
        private void Execute<T>(IList<T> collection, Action<T> action, string invoker, ParallelOptions parallelOptions)
            where T : class
        {
            var parallelResult = Parallel.ForEach(
                collection,
                parallelOptions,
                (item, loopState) =>
                    {
                        if (action != null)
                        {
                            InvokeAction(action, item);
                        }
                        else if (item is Action)
                        {
                            (item as Action)?.Invoke();
                        }

                        if (loopState.ShouldExitCurrentIteration || loopState.IsExceptional)
                        {
                            loopState.Stop();
                        }
                    });

            // IsCompleted is false when the loop was stopped, which is reported as a sync failure.
            if (parallelResult.IsCompleted)
            {
                this._log.WithCustomProperty("invoker", invoker).WithCustomProperty("ItemType", typeof(T).Name).Information("Parallel execution for item COMPLETED.");
            }
            else
            {
                var errorMessage = FormattableString.Invariant($"[{invoker}] Parallel execution for item of type {typeof(T).Name} encountered LOOP ERROR.");
                this._log.WithCustomProperty("invoker", invoker).WithCustomProperty("ItemType", typeof(T).Name).Error("Parallel execution for item encountered LOOP ERROR.");
                throw new CapiSyncFailedException(errorMessage);
            }
        }

        private static void InvokeAction<T>(Action<T> action, T item)
            where T : class
        {
            action(item);
        }

        private int GetParallelismDegree(int highParallelismDegree, int mediumParallelismDegree)
        {
            var capiSyncMode = this._settingsManager.GetSetting(SettingKey.SyncMode);
            int parallelismDegree;
            // Any mode other than "high" or "medium", including no setting, runs one at a time.
            switch (capiSyncMode)
            {
                case "high":
                    parallelismDegree = highParallelismDegree;
                    break;
                case "medium":
                    parallelismDegree = mediumParallelismDegree;
                    break;
                default:
                    parallelismDegree = 1;
                    break;
            }

            return parallelismDegree;
        }

        private static int GetValidParallelismDegree(int parallelismDegree)
        {
            // -1 means unlimited to ParallelOptions; 0 or other negatives become -1, e.g. 0 gives
            // -1.
            return parallelismDegree == -1 || parallelismDegree > 0 ? parallelismDegree : -1;
        }
    }
}
