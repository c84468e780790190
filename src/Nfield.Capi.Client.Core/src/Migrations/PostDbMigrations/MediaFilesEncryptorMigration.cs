/*
 * A post domain-database migration, bound with others to IPostDomainDatabaseMigration. When the
 * database comes from a version below 205, it logs a message and has the media helper migrate
 * captured media files that are not yet encrypted.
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
    public class MediaFilesEncryptorMigration : IPostDomainDatabaseMigration
    {
        private readonly IMediaFilesConverterHelper _mediaFilesConverterHelper;
        private readonly ILogger _log;

        public MediaFilesEncryptorMigration(IMediaFilesConverterHelper mediaFilesConverterHelper, ILogger log)
        {
            Ensure.ArgumentNotNull(log, "log");

            _mediaFilesConverterHelper = mediaFilesConverterHelper;
            // ForContext tags each log event written through _log with this type.
            _log = log.ForContext(GetType());
        }

        [System.Security.SecurityCritical]
        public void Migrate(long oldVersion, long newVersion)
        {
            // A database at version 204 runs the conversion, and 205 or later skips it, whatever
            // newVersion is.
            if (oldVersion < 205)
            {
                _log.Write(LogEventLevel.Information, "PostDomainDatabaseMigration: MediaFilesEncryptor");

                _mediaFilesConverterHelper.MigrateUnencryptedCapturedMediaFiles();
            }
        }
    }
}
