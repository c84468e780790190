/*
 * A database migration step, registered as one of many bindings, that writes the current user's
 * domain id onto every stored interview result. It runs only when the database is upgraded from a
 * version older than a fixed threshold.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;

namespace Nfield.Capi.Client.Core.Migrations.PostDbMigrations
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "No way to avoid this!")]
    [Binding(typeof(IPostDomainDatabaseMigration), AllowMultipleBindings = true)]
    public class SetDomainIdInInterviewResultsMigration : IPostDomainDatabaseMigration
    {
        /// <summary>
        /// Any oldVersion below this value triggers the update; versions at or above it skip it.
        /// </summary>
        private const long InterviewDataWithDomainIdVersion = DatabaseVersions.CAPI_2014_Q4_Sprint_06;

        private readonly IInterviewResultsRepository _interviewResultsRepository;

        private readonly ILogger _log;

        private readonly ICurrentUser _currentUser;

        public SetDomainIdInInterviewResultsMigration(IInterviewResultsRepository interviewResultsRepository, ILogger log,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(currentUser, "currentUser");

            _interviewResultsRepository = interviewResultsRepository;
            _currentUser = currentUser;
            _log = log.ForContext(GetType());
        }

        /// <summary>
        /// Only oldVersion is checked; newVersion plays no part. An upgrade starting below the
        /// threshold stamps all results with one domain id in a single repository call.
        /// </summary>
        public void Migrate(long oldVersion, long newVersion)
        {
            if (oldVersion < InterviewDataWithDomainIdVersion)
            {
                const string logMessage = 
                    "PostDomainDatabaseMigration: SetDomainIdInInterviewResults";
                _log.Information(logMessage);
                _interviewResultsRepository.UpdateDomainIdForAllResults(_currentUser.DomainId);
            }
        }
    }
}
