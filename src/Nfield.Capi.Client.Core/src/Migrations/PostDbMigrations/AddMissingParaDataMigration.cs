/*
 * A post domain-database migration, one of several bound to IPostDomainDatabaseMigration. When the
 * database being upgraded started below version 209, it logs a message and has the injected helper
 * add missing para data.
 */
using Nfield.Capi.Client.Core.DataAccess;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;
using Serilog.Events;

namespace Nfield.Capi.Client.Core.Migrations.PostDbMigrations
{
    [Binding(typeof(IPostDomainDatabaseMigration), AllowMultipleBindings = true)]
    public class AddMissingParaDataMigration : IPostDomainDatabaseMigration
    {
        private readonly IAddMissingParaDataHelper _adder;
        private readonly ILogger _log;

        public AddMissingParaDataMigration(IAddMissingParaDataHelper adder, ILogger log)
        {
            Ensure.ArgumentNotNull(log, "log");

            _adder = adder;
            // ForContext tags each log event written through _log with this type.
            _log = log.ForContext(GetType());
        }

        [System.Security.SecurityCritical]
        public void Migrate(long oldVersion, long newVersion)
        {
            // Only oldVersion decides. A database at 208 runs the helper, and one at 209 or later
            // skips it, whatever newVersion is.
            if (oldVersion < 209)
            {
                _log.Write(LogEventLevel.Information, "PostDomainDatabaseMigration: AddMissingParaDataAsync");

                _adder.AddMissingParaData();
            }
        }
    }
}
