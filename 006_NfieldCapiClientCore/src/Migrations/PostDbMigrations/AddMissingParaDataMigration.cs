/*
 * Runs as one of possibly several bound post-migration steps for a domain database. When the
 * database came from a version below 209, it logs the step and asks the injected helper to add
 * missing paradata.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.DataAccess;
using Serilog;
namespace Nfield.Capi.Client.Core.Migrations.PostDbMigrations
{
    [Binding(typeof(IPostDomainDatabaseMigration), AllowMultipleBindings = true)]
    public class AddMissingParaDataMigration : IPostDomainDatabaseMigration
    {
        private readonly IAddMissingParaDataHelper _adder;
        private readonly ILogger _log;

        /// <summary>
        /// Only log is checked for null; adder is stored as given.
        /// </summary>
        public AddMissingParaDataMigration(IAddMissingParaDataHelper adder, ILogger log)
        {
            Ensure.ArgumentNotNull(log, "log");
            _adder = adder;
            _log = log.ForContext(GetType());
        }

        public void Migrate(long oldVersion, long newVersion)
        {
            if (oldVersion < 209)
            {
                _log.Information("PostDomainDatabaseMigration: AddMissingParaData");
                _adder.AddMissingParaData();
            }
        }
    }
}
