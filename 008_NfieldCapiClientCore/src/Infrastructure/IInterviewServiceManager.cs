/*
 * Starts, stops, unbinds and reloads the interview service, and waits for it to run, returning a
 * bool.
 */
namespace Nfield.Capi.Client.Core.Infrastructure
{
    public interface IInterviewServiceManager
    {
        INancyService Service { get; }
        void StartService();
        void StopService();
        void UnbindService();
        bool WaitForRunning();
        void ReloadWhenNeeded();
    }
}
