using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Media;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Core.Migrations.PostDbMigrations
{
    [Binding(typeof(IPostDomainDatabaseMigration), AllowMultipleBindings = true)]
    public class MediaFilesEncryptorMigration : IPostDomainDatabaseMigration
    {
        private readonly IMediaFilesConverterHelper _mediaFilesConverterHelper;
        private readonly ILogger _log;

        public MediaFilesEncryptorMigration(IMediaFilesConverterHelper mediaFilesConverterHelper, ILogger log)
        {
            Ensure.ArgumentNotNull(log, "log");

            // The helper is not null-checked here, unlike the log, so a missing binding fails only
            // when Migrate runs the conversion.
            _mediaFilesConverterHelper = mediaFilesConverterHelper;
            _log = log.ForContext(GetType());
        }

        public void Migrate(long oldVersion, long newVersion)
        {
            // Only stores older than version 205 can still hold unencrypted captured media, so
            // newer upgrades skip the conversion.
            if (oldVersion < 205)
            {
                _log.Information("PostDomainDatabaseMigration: MediaFilesEncryptor");
                _mediaFilesConverterHelper.MigrateUnencryptedCapturedMediaFiles();
            }
        }
    }
}
