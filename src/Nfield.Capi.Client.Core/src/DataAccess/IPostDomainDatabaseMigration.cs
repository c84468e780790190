/*
 * Runs a migration step, given the old and new version numbers as long.
 */
namespace Nfield.Capi.Client.Core.DataAccess
{
    public interface IPostDomainDatabaseMigration
    {
        void Migrate(long oldVersion, long newVersion);
    }
}
