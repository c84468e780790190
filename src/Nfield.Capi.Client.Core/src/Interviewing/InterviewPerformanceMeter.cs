using System;
using System.Threading;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine;

namespace Nfield.Capi.Client.Core.Interviewing
{
    /// <summary>
    /// Async adapter over the device meter. Each call runs synchronously and returns a completed
    /// task, and the token is ignored.
    /// </summary>
    [Binding(typeof(IPerformanceMeter), Behavior = BindingBehavior.Singleton)]
    public class InterviewPerformanceMeter : IPerformanceMeter, IDisposable
    {
        private readonly ICapiPerformanceMeter _capiPerformanceMeter;

        public InterviewPerformanceMeter(ICapiPerformanceMeter capiPerformanceMeter)
        {
            Ensure.ArgumentNotNull(capiPerformanceMeter, "capiPerformanceMeter");
            _capiPerformanceMeter = capiPerformanceMeter;
        }

        public Task HaltAsync(CancellationToken cancellationToken)
        {
            Unused.Parameter(cancellationToken);
            _capiPerformanceMeter.Halt();
            return Task.CompletedTask;
        }

        public Task InitializeAsync(string path, string brand, string model, string version, CancellationToken cancellationToken)
        {
            Unused.Parameter(cancellationToken);
            // Path, brand, model and version go to the device meter unchanged, with no checks
            // here.
            _capiPerformanceMeter.Initialize(path, brand, model, version);
            return Task.CompletedTask;
        }

        public Task StartAsync(string id, CancellationToken cancellationToken)
        {
            Unused.Parameter(cancellationToken);
            _capiPerformanceMeter.Start(id);
            return Task.CompletedTask;
        }

        #region IDisposable with Dispose pattern

        /// <summary>
        /// Disposing this singleton also disposes the wrapped device meter, which is passed in
        /// through the constructor rather than created here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (isDisposed)
            {
                return;
            }

            // The device meter is a managed object, so it is disposed only on the explicit Dispose
            // path. This class declares no finalizer, so disposing is true on every call shown
            // here.
            if (disposing)
            {
                // Dispose
                _capiPerformanceMeter.Dispose();
            }

            // Set even when disposing is false, so a second Dispose returns early and never
            // disposes the device meter twice.
            isDisposed = true;
        }

        private bool isDisposed;

        #endregion
    }
}
