/*
 * Takes old and new version numbers for a step after a domain database migration.
 */
namespace Nfield.Capi.Client.Core.DataAccess
{
    public interface IPostDomainDatabaseMigration
    {
        void Migrate(long oldVersion, long newVersion);
    }
}
