/*
 * Records one sync history entry for the logged-in interviewer, holding the sync result, type and
 * survey from the parameters, the UTC time of the call and the app version code. The entry is
 * stored through the sync history repository.
 */
using System;

using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Repositories;

using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("SaveSyncHistory")]
    internal sealed class SaveSyncHistoryCmdlet : CmdletBase<SaveSyncHistoryParameters>
    {
        private readonly IDeviceInformation _deviceInformation;
        private readonly ISyncHistoryRepository _syncHistoryRepository;
        private readonly ICurrentUser _currentUser;

        public SaveSyncHistoryCmdlet(IDeviceInformation deviceInformation,
            ISyncHistoryRepository syncHistoryRepository,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(deviceInformation, nameof(deviceInformation));
            Ensure.ArgumentNotNull(syncHistoryRepository, nameof(syncHistoryRepository));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _deviceInformation = deviceInformation;
            _syncHistoryRepository = syncHistoryRepository;
            _currentUser = currentUser;
        }

        protected override void Execute(SaveSyncHistoryParameters parameters)
        {
            // Null parameters throw even when nobody is logged in, because this check comes first.
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            // A null interviewer id is taken as no user logged in, and nothing is stored.
            if (_currentUser.InterviewerId == null)
            {
                //user not loged in
                return;
            }

            var syncHistory = new SyncHistory
            {
                SyncResult = parameters.SyncResult,
                LastSynchronization = DateTime.UtcNow,
                InterviewerId = _currentUser.InterviewerId,
                SyncType = parameters.SyncType,
                SurveyId = parameters.SurveyId,
                AppVersion = _deviceInformation.AppVersionCode
            };

            _syncHistoryRepository.StoreData(syncHistory);
        }
    }
}
