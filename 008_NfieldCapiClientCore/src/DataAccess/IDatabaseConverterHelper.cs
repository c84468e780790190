/*
 * Migrates one domain's database file given its key and a nullable database version.
 */
namespace Nfield.Capi.Client.Core.DataAccess
{
    public interface IDatabaseConverterHelper
    {
        void MigrateDatabaseFile( string domainId, string encryptionKey, long? dbVersion );
    }
}
