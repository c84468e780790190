/*
 * Queues survey ids and uploads them in the background, one at a time, on a single worker task
 * that runs only while the service is started, the network is up and the queue has items. All
 * shared state is guarded by _syncRoot. The worker clears its own task reference and exits when it
 * runs out of work, and Start or EnqueueSync launch a new one. A failed survey goes back to the
 * end of the queue, and the next try comes after up to 30 seconds or sooner when the wait event is
 * set, which Stop uses to make the worker exit promptly.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using TordeRia.Nfield;
using Serilog;
using SyncType = TordeRia.Nfield.Capi.Interviewing.Service.Client.SyncType;

namespace Nfield.Capi.Client.Core.Communication
{
    [Binding(typeof(IAutoSyncService), Behavior = BindingBehavior.Singleton)]
    public class AutoSyncService : IAutoSyncService
    {
        /// <summary>
        /// Longest pause between a failed item and the next attempt.
        /// </summary>
        private const int WaitingSeconds = 30;

        private readonly INetworkManager _connectionListener;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ILogger _log;
        private readonly object _syncRoot;
        private readonly Queue<string> _queue;
        /// <summary>
        /// Manual reset event created signaled; it is reset before each worker starts, so the
        /// worker's wait blocks until it times out or Stop sets it.
        /// </summary>
        private readonly IEventWaitHandle _processingEvent;

        private bool _isStarted;
        /// <summary>
        /// Non-null from worker start until the worker clears it under _syncRoot just before
        /// exiting.
        /// </summary>
        private Task _processor;
        /// <summary>
        /// Replaced by each Start and EnqueueSync call, so queued items run with the most recent
        /// token, not the one passed when they were queued.
        /// </summary>
        private CancellationToken _cancellationToken;

        private bool IsProcessing
        {
            get { return _processor != null; }
        }

        /// <summary>
        /// All three must hold for the worker to take another item; losing any one ends the worker
        /// at its next check.
        /// </summary>
        private bool ShouldProcess
        {
            get { return _isStarted && _queue.Count > 0 && _connectionListener.IsConnectionAvailable; }
        }

        public AutoSyncService(INetworkManager connectionListener, ILogger log, ICmdletInvoker cmdletInvoker, IEventWaitHandleFactory eventWaitHandleFactory)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(connectionListener, "connectionListener");
            Ensure.ArgumentNotNull(eventWaitHandleFactory, "eventWaitHandleFactory");

            _log = log.ForContext(this.GetType());
            _connectionListener = connectionListener;
            _cmdletInvoker = cmdletInvoker;
            _processingEvent = eventWaitHandleFactory.CreateManualResetEvent(true);
            _queue = new Queue<string>();
            _syncRoot = new object();

            _isStarted = false;
        }

        private void OnNetworkAvailable(object sender, EventArgs eventArgs)
        {
            lock (_syncRoot)
            {
                if (_connectionListener.IsConnectionAvailable)
                {
                    StartProcessingIfNeeded();
                }
                else if (IsProcessing)
                {
                    _processingEvent.Set(); // signal worker thread
                }
            }
        }

        public void Start(CancellationToken cancellationToken)
        {
            _log.Verbose("Starting AutoSyncService");

            lock (_syncRoot)
            {
                _cancellationToken = cancellationToken;
                _isStarted = true;

                StartProcessingIfNeeded();
            }
        }

        /// <summary>
        /// Returns the running worker, or a completed task when none runs, so a caller can await
        /// the end of the current item; queued items stay for a later Start.
        /// </summary>
        public Task Stop()
        {
            _log.Verbose("Stopping AutoSyncService");

            lock (_syncRoot)
            {
                _isStarted = false;

                _processingEvent.Set(); // signal worker thread

                return _processor ?? Task.FromResult(true);
            }
        }

        /// <summary>
        /// Duplicates are not filtered: enqueuing the same survey twice syncs it twice.
        /// </summary>
        public void EnqueueSync(string surveyId, CancellationToken cancellationToken)
        {
            _log.WithCustomProperty("SurveyId", surveyId).Verbose("Enqueue survey: {0} for auto sync", surveyId);

            lock (_syncRoot)
            {
                _queue.Enqueue(surveyId);
                _cancellationToken = cancellationToken;

                StartProcessingIfNeeded();
            }
        }

        /// <summary>
        /// Allowed only once Stop has run and the worker has exited; otherwise it throws and the
        /// queue is kept.
        /// </summary>
        public void ClearQueue()
        {
            _log.Verbose("Clear autosync queue");

            lock (_syncRoot)
            {
               if (_isStarted || IsProcessing)
               {     
                    throw new InvalidOperationException("Unable to clear the auto sync queue while is not (fully) stopped");
               }

               _queue.Clear();
            }
        }

        /// <summary>
        /// Callers hold _syncRoot. Does nothing unless started and connected and never starts a
        /// second worker; an empty queue still starts one, which exits at its first check.
        /// </summary>
        private void StartProcessingIfNeeded()
        {
            if (!_isStarted || !_connectionListener.IsConnectionAvailable)  // cannot start when not started, or no connection
            {
                return;
            }

            if (IsProcessing) // is already processing
            {
                return;
            }

            // start working
            _processingEvent.Reset();
            // The event was reset just before this, so a Set left over from an earlier Stop does
            // not cut this worker's waits short.
            _processor = Task.Factory.StartNew(this.ProcessItems);
        }

        /// <summary>
        /// Each item is dequeued under the lock but synced outside it, so EnqueueSync, Start and
        /// Stop are not held up during a sync.
        /// </summary>
        private void ProcessItems()
        {
            while (true)
            {
                string surveyId;

                // try to process the first item
                lock (_syncRoot)
                {
                    if (!ShouldProcess)
                    {
                        // There is nothing left to process, so clean up.
                        _processor = null;
                        break;
                    }

                    surveyId = _queue.Dequeue();
                }

                _log.WithCustomProperty("Item", surveyId).Verbose("Dequeued surveyId from autosync");

                // After a success the worker exits only on an empty queue; started state and
                // connection are checked again at the top of the next iteration.
                if (ProcessItem(surveyId)) // item was processed, process next item
                {
                    lock (_syncRoot)
                    {
                        if (_queue.Count == 0)
                        {
                            _processor = null; // stop, drop the current task
                            break;
                        }
                    }
                }
                else // item was not processed (exception or other problem) - requeue
                {
                    lock (_syncRoot)
                    {
                        // The failed id moves to the back: with [A, B] and A failing, the queue
                        // becomes [B, A] and B is tried after the wait.
                        _queue.Enqueue(surveyId);

                        if (!ShouldProcess)
                        {
                            _processor = null; // stop, drop the current task
                            break;
                        }
                    }

                    // wait for an event to unlock the thread that is active after x seconds
                    _processingEvent.WaitOne(TimeSpan.FromSeconds(WaitingSeconds)); 
                }
            }
        }

        /// <summary>
        /// Runs sign-in, upload and status update in order, blocking the worker thread on each; any
        /// exception from these steps marks the item as failed so it is requeued. Sign-out is
        /// attempted however the steps end, and its own failure is only logged.
        /// </summary>
        private bool ProcessItem(string surveyId)
        {
            try
            {
                _log
                    .WithCustomProperty("SurveyId", surveyId)
                    .Verbose("signing in to automatically sync survey");
                _cmdletInvoker.SyncSignInAsync(_cancellationToken).GetAwaiter().GetResult();

                _log.WithCustomProperty("SurveyId", surveyId).Verbose("Automatically syncing survey");

                _cmdletInvoker.UploadSurveyAsync(surveyId, SyncType.Auto, _cancellationToken).GetAwaiter().GetResult();
                _cmdletInvoker.UpdateSyncStatusAsync(SyncType.Auto, true, _cancellationToken).GetAwaiter().GetResult();



                _log.WithCustomProperty("SurveyId", surveyId).Verbose("Survey has been synced automatically");

                return true;
            }
            catch (Exception ex)
            {
                // Log exceptions but don't show them in the GUI
                _log.WithCustomProperty("SurveyId", surveyId).Error(ex, "Error during auto sync");

                // these exceptions are not messages to display to the user!
                return false;
            }
            finally
            {
                try
                {
                    _cmdletInvoker.SyncSignOut();
                }
                catch (Exception ex)
                {
                    _log.WithCustomProperty("SurveyId", surveyId).Error(ex, "Error during auto sync sign-out");
                }
            }
        }

        /// <summary>
        /// Gives the running worker or a completed task, so code in this assembly can await the
        /// current worker's exit.
        /// </summary>
        internal Task CurrentlyProcessingTask
        {
            get
            {
                lock (_syncRoot)
                {
                    return _processor ?? Task.FromResult(0);
                }
            }
        }
    }

    public interface IConnectionListener
    {
        event EventHandler NetworkAvailable;

        bool IsConnectionAvailable { get; }
    }
}
