/*
 * Adds a wait for startup to the cross-app-domain request processor contract.
 */
namespace Nfield.Capi.Client.Core.Infrastructure
{
    public interface INancyService : ICrossAppDomainRequestProcessor
    {
        void WaitForNancyRunning();
    }
}
