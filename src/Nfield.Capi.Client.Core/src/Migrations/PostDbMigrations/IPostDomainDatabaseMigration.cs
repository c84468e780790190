/*
 * Runs a migration step, given the old version, the new version and an encryption key.
 */
namespace Nfield.Capi.Client.Core.Migrations.PostDbMigrations
{
    public interface IPostDomainDatabaseMigration
    {
        void Migrate(long oldVersion, long newVersion, string encryptionKey);
    }
}
