/*
 * Contract for storing, updating and finding domains by id, and for checking whether a
 * FeatureToggle is enabled for a given domain.
 */
using Nfield.Capi.Client.Core.ClientData;
using TordeRia.Nfield.FeatureToggling;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface IDomainsRepository
    {
        void StoreDomain(Domain domain);

        void UpdateDomain(Domain domain);

        Domain FindDomain(string domainId);

        bool IsFeatureToggleEnabled(string domainId, FeatureToggle featureToggle);
    }
}
