/*
 * Migrates a database file, given a domain id and an encryption key.
 */
namespace Nfield.Capi.Client.Core.DataAccess
{
    public interface IDatabaseConverterHelper
    {
        void MigrateDatabaseFile(string domainId, string encryptionKey);
    }
}
