/*
 * Shares its Migrate signature with IPostDomainDatabaseMigration, taking old and new versions.
 */
namespace Nfield.Capi.Client.Core.DataAccess
{
    public interface IPostDomainDatabaseMigrator
    {
        void Migrate(long oldVersion, long newVersion);
    }
}
