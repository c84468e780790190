/*
 * Disposable web server engine that starts, halts, cancels all requests and raises
 * ListeningStarted.
 */
using System;

namespace Nfield.Capi.Client.Core.Infrastructure
{
    public interface ILightweightWebserverEngine : IDisposable
    {
        void Start();

        void Halt();

        void CancelAllRequests();

        event EventHandler ListeningStarted;
    }
}
