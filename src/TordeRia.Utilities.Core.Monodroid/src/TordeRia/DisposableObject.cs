using System;
using System.Threading;

namespace TordeRia
{
    /// <summary>
    /// Base for one-time disposal. Derived classes override Dispose(bool) and call base so that
    /// IsDisposed is set.
    /// </summary>
    public abstract class DisposableObject : IDisposable
    {
        private int _disposeCalled;

        ~DisposableObject()
        {
            try
            {
                Dispose(false);
            }
            catch
            {
                // A finalizer must not throw.
            }
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            // Only the first call disposes, even when calls race.
            if (Interlocked.Exchange(ref _disposeCalled, 1) == 1)
            {
                return;
            }

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }
    }
}
