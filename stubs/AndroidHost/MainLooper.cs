// Stands in for Android's main thread and its Looper, and for the dispatcher MAUI builds on it
// (IDispatcher, IDispatcherProvider, IDispatcherTimer): one thread runs the queued work in order,
// and awaits that start on it come back to it, as on the device's UI thread.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Dispatching;

namespace AndroidHost
{
    public sealed class MainLooper : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        public MainLooper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == _thread;

        public void Post(Action action) => _queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
            }
            else
            {
                Run(() => d(state)).GetAwaiter().GetResult();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the work on the main thread and completes with its result.</summary>
        public Task<T> Run<T>(Func<T> work)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(work());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task;
        }

        public Task Run(Action work) => Run(() => { work(); return true; });

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // On a device this would end the app; here it is shown and the loop goes on.
                    Console.WriteLine("!! unhandled exception on the main thread: " + ex);
                }
            }
        }
    }

    public sealed class LooperDispatcher : IDispatcher, IDispatcherProvider
    {
        private readonly MainLooper _looper;

        public LooperDispatcher(MainLooper looper)
        {
            _looper = looper;
        }

        public bool IsDispatchRequired => !_looper.IsMainThread;

        public bool Dispatch(Action action)
        {
            _looper.Post(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => _looper.Post(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new LooperTimer(_looper);

        // There is one looper thread; every thread is given its dispatcher.
        public IDispatcher GetForCurrentThread() => this;
    }

    public sealed class LooperTimer : IDispatcherTimer
    {
        private readonly MainLooper _looper;
        private Timer _timer;

        public LooperTimer(MainLooper looper)
        {
            _looper = looper;
        }

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            var period = IsRepeating ? Interval : Timeout.InfiniteTimeSpan;
            _timer = new Timer(_ => _looper.Post(OnTick), null, Interval, period);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void OnTick()
        {
            if (_timer == null)
            {
                return;
            }
            if (!IsRepeating)
            {
                Stop();
            }
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
