/*
 * Returns the most recent full sync history entry for the current interviewer, either the last
 * successful one or the last unsuccessful one.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;

namespace Nfield.Capi.Client.Core.Business
{
    [Binding(typeof(IGetLastFullSyncFunction), Behavior = BindingBehavior.Singleton)]
    public class GetLastFullSyncFunction : IGetLastFullSyncFunction
    {
        private readonly ILogger _logger;
        private readonly ISyncHistoryRepository _syncHistoryRepository;
        private readonly ICurrentUser _currentUser;

        public GetLastFullSyncFunction(ILogger logger, ISyncHistoryRepository syncHistoryRepository, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(syncHistoryRepository, "syncHistoryRepository");
            Ensure.ArgumentNotNull(currentUser, "currentUser");

            _logger = logger.ForContext(GetType());
            _syncHistoryRepository = syncHistoryRepository;
            _currentUser = currentUser;
        }

        public SyncHistory Execute(bool successful)
        {
            _logger.Debug("Executing GetLastSuccessfulFullSyncAction");

            if (successful)
            {
                // For successful syncs, when the current interviewer has no entry, falls back to
                // the query made with a null interviewer id. The unsuccessful branch has no such
                // fallback and can return null.
                return _syncHistoryRepository.GetLastSuccessfulFullSync(_currentUser.InterviewerId) ?? _syncHistoryRepository.GetLastSuccessfulFullSync(null);
            }
            else
            {
                return _syncHistoryRepository.GetLastUnsuccessfulFullSync(_currentUser.InterviewerId);
            }
        }
    }
}
