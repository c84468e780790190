using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Core.Migrations.PostDbMigrations
{
    [Binding(typeof(IPostDomainDatabaseMigration), AllowMultipleBindings = true)]
    public class SetDomainIdInInterviewResultsMigration : IPostDomainDatabaseMigration
    {
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly ILogger _log;

        public SetDomainIdInInterviewResultsMigration(IInterviewResultsRepository interviewResultsRepository, ILogger log)
        {
            Ensure.ArgumentNotNull(log, "log");

            // The repository is not null-checked; a missing binding surfaces as a failure inside
            // Migrate.
            _interviewResultsRepository = interviewResultsRepository;
            _log = log.ForContext(GetType());
        }

        public void Migrate(long oldVersion, long newVersion)
        {
            // Applies only when upgrading from below 209, and stamps every stored result with the
            // signed-in user's domain id, so a user must be current when it runs.
            if (oldVersion < 209)
            {
                _log.Information("PostDomainDatabaseMigration: SetDomainIdInInterviewResults");
                _interviewResultsRepository.UpdateDomainIdForAllResults(ClientData.CurrentUser.Current.DomainId);
            }
        }
    }
}
