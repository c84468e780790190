/*
 * Starts, stops, waits for and reloads the interview service. It passes requests through with the
 * same signature as ICrossAppDomainRequestProcessor but does not inherit it.
 */
using System;

namespace Nfield.Capi.Client.Core.Infrastructure
{
    public interface IInterviewServiceManager : IDisposable
    {
        void StartService();

        void StopService();

        bool WaitForServiceRunning();

        void ReloadService();

        CrossAppDomainHttpResponse ProcessRequest(CrossAppDomainHttpRequest request);
    }
}
