/*
 * A disposable web server engine that starts, halts and signals when listening begins.
 */
using System;

namespace Nfield.Capi.Client.Core.Infrastructure
{
    public interface ILightweightWebserverEngine : IDisposable
    {
        void Start();
        void Halt();
        event EventHandler ListeningStarted;
    }
}
