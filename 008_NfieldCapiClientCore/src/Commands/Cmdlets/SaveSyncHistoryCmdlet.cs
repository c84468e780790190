/*
 * Records the outcome of one synchronization run. Execute builds a SyncHistory entry from the
 * parameters, the signed-in user and the application settings, then stores it through the sync
 * history repository.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System;
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.CmdletParameters;
    using Nfield.Capi.Client.Core.Repositories;
    using Ensure = TordeRia.Ensure;

    [CmdletDefinition(CmdletTokens.SaveSyncHistory)]
    internal sealed class SaveSyncHistoryCmdlet : CmdletBase<SaveSyncHistoryParameters>
    {
        private readonly IApplicationSettings _applicationSettings;
        private readonly ISyncHistoryRepository _syncHistoryRepository;

        public SaveSyncHistoryCmdlet(IApplicationSettings applicationSettings, ISyncHistoryRepository syncHistoryRepository)
        {
            Ensure.ArgumentNotNull(applicationSettings, "applicationSettings");
            Ensure.ArgumentNotNull(syncHistoryRepository, "syncHistoryRepository");

            _applicationSettings = applicationSettings;
            _syncHistoryRepository = syncHistoryRepository;
        }

        protected override void Execute(SaveSyncHistoryParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            var user = CurrentUser.Current;

            // LastSynchronization is the UTC time at which this command runs. InterviewerId comes
            // from the current user rather than the parameters, and AppVersion from the
            // application settings.
            var syncHistory = new SyncHistory
            {
                Successful = parameters.SuccessState,
                LastSynchronization = DateTime.UtcNow,
                InterviewerId = user.InterviewerId,
                SyncType = parameters.SyncType,
                SurveyId = parameters.SurveyId,
                AppVersion = _applicationSettings.VersionNumber
            };

            _syncHistoryRepository.StoreData(syncHistory);
        }
    }
}
