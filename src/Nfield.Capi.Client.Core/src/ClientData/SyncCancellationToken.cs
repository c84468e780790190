/*
 * Keeps one process-wide cancellation source for synchronisation. Reading CancellationSyncToken
 * creates a source lazily, CancelSyncToken cancels the source if one exists, and StartSyncToken
 * replaces it only when none exists or it was cancelled. A token read before a cancel stays
 * cancelled, so callers need StartSyncToken and a fresh read to get a live token.
 */
using System;
using System.Threading;

namespace Nfield.Capi.Client.Core.ClientData
{
    [Serializable]
    public static class SyncCancellationToken
    {
        static CancellationTokenSource _cancellationSource;

        public static CancellationToken CancellationSyncToken
        {
            get
            {
                if (_cancellationSource == null)
                {
                    _cancellationSource = new CancellationTokenSource();
                }
                return _cancellationSource.Token;
            }
        }

        public static void CancelSyncToken()
        {
            _cancellationSource?.Cancel();
        }

        public static void StartSyncToken()
        {
            if (_cancellationSource == null || _cancellationSource.Token.IsCancellationRequested)
            {
                _cancellationSource = new CancellationTokenSource();
            }
        }
    }
}
