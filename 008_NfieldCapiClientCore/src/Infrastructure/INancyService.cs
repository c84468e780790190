/*
 * A request processor that can also be started, stopped and awaited until running.
 */
namespace Nfield.Capi.Client.Core.Infrastructure
{
    public interface INancyService: ICrossAppDomainRequestProcessor
    {
        void StartService();
        void StopService();
        void WaitForRunning();
    }
}
