using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Media;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Core.Migrations.PostDbMigrations
{
    /// <summary>
    /// Registered alongside the other post-database migrations; each one decides from the version
    /// pair whether it applies.
    /// </summary>
    [Binding(typeof(IPostDomainDatabaseMigration), AllowMultipleBindings = true)]
    public class RemoveMediaFilesSignaturesMigration : IPostDomainDatabaseMigration
    {
        private readonly ILogger _log;
        private readonly IRemoveMediaFileSignaturesHelper _helper;

        public RemoveMediaFilesSignaturesMigration(ILogger log, IRemoveMediaFileSignaturesHelper helper)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(helper, "helper");

            _log = log.ForContext(GetType());
            _helper = helper;
        }

        public void Migrate(long oldVersion, long newVersion)
        {
            // Runs only when upgrading from a stored version below 212; later upgrades skip it, so
            // the signature files are removed once per device.
            if (oldVersion < 212)
            {
                _log.Information("PostDomainDatabaseMigration: RemoveMediaFilesSignatures");
                _helper.RemoveSignatureFiles();
            }
        }
    }
}
