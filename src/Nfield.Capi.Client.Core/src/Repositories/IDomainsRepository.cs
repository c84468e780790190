/*
 * Stores and updates a Domain, and finds one by its string id.
 */
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface IDomainsRepository
    {
        void StoreDomain(Domain domain);

        void UpdateDomain(Domain domain);
        Domain FindDomain(string domainId);
    }
}
