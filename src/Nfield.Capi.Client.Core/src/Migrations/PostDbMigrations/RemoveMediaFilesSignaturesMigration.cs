/*
 * A post domain-database migration, one of several bound to IPostDomainDatabaseMigration. It
 * removes media file signature files through its helper when the upgrade starts from a version
 * below 212. Both constructor arguments are checked before they are stored.
 */
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Media;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;
using Serilog.Events;

namespace Nfield.Capi.Client.Core.Migrations.PostDbMigrations
{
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

        [System.Security.SecurityCritical]
        public void Migrate(long oldVersion, long newVersion)
        {
            // Only oldVersion is tested, so any upgrade starting at 211 or lower runs
            // RemoveSignatureFiles.
            if (oldVersion < 212)
            {
                _log.Write(LogEventLevel.Information, "PostDomainDatabaseMigration: RemoveMediaFilesSignatures");

                _helper.RemoveSignatureFiles();
            }
        }
    }
}
