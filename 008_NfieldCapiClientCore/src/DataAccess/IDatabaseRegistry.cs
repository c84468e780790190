/*
 * Holds the master database and the current domain's database, and sets up or removes domain
 * databases by id.
 */
namespace Nfield.Capi.Client.Core.DataAccess
{
    public interface IDatabaseRegistry
    {
        IDatabase MasterDatabase { get; }
        IDatabase CurrentDomainDatabase { get; }

        void InitializeDomainDatabase( string domainId, string encryptionKey );
        void RemoveDomain(string domainId);
    }
}
