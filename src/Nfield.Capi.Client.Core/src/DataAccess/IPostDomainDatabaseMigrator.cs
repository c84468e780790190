namespace Nfield.Capi.Client.Core.DataAccess
{
    /// <summary>
    /// Performs an extended database migration.
    /// </summary>
    public interface IPostDomainDatabaseMigrator
    {
        /// <summary>
        /// Migrates the specified new version.
        /// </summary>
        /// <param name="oldVersion">
        /// Old DB version
        /// </param>
        /// <param name="newVersion">
        /// Next DB version
        /// </param>
        void Migrate(long oldVersion, long newVersion);
    }
}
