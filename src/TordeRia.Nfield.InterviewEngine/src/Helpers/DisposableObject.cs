/*
 * Base class for the dispose pattern: the public Dispose runs the virtual Dispose(true) at most
 * once and suppresses finalization, while the finalizer calls Dispose(false) and swallows its
 * exceptions.
 */
using System;
using System.Threading;

namespace TordeRia.Nfield.InterviewEngine.Helpers
{
    internal abstract class DisposableObject :
        IDisposable
    {
        #region No derived classes should override the Finalize method directly

        ~DisposableObject()
        {
            try
            {
                // Finalizer calls Dispose(false)
                this.Dispose(false);
            }
            catch
            {
                // Ignore any exceptions from the finalizer
            }
        }

        #endregion

        #region Public members

        protected virtual void Dispose(bool disposing)
        {
            // This is set on both paths, including the finalizer, so overrides must call the base
            // method.
            IsDisposed = true;
        }

        public void Dispose()
        {
            // The atomic swap makes a repeated or concurrent call return early, so derived cleanup
            // runs only once.
            if (Interlocked.Exchange(ref this.disposeCalled_, 1) == 1)
                return;

            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool IsDisposed { get; private set; }

        #endregion
        #region Private data members

        int disposeCalled_;

        #endregion
    }
}
