/*
 * Reports the result of a sync to the server, either in general or for one survey, and never lets
 * a failure of that report escape to the caller.
 */
using System;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.CmdletParameters;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("UpdateSyncStatus")]
    internal sealed class UpdateSyncStatusCmdlet : CmdletBaseAsync<UpdateSyncStatusParameters>
    {
        private readonly ISyncStatusClient _syncStatusClient;
        private readonly ILogger _log;

        public UpdateSyncStatusCmdlet(
            ILogger logProvider,
            ISyncStatusClient syncStatusClient)
        {
            logProvider.ArgumentNotNull(nameof(logProvider));
            syncStatusClient.ArgumentNotNull(nameof(syncStatusClient));

            _syncStatusClient = syncStatusClient;
            _log = logProvider.ForContext(GetType());
        }

        protected override async Task ExecuteAsync(UpdateSyncStatusParameters parameters)
        {
            parameters.ArgumentNotNull(nameof(parameters));

            try
            {
                // A null or empty SurveyId sends the general status; any other value reports the
                // sync state for that survey, and either response is disposed if not null.
                if (string.IsNullOrEmpty(parameters.SurveyId))
                {
	                (await _syncStatusClient.PostAsync(parameters.SyncType, parameters.IsSuccessful, CancellationToken).ConfigureAwait(false))?.Dispose();
	            }
                else
                {
					(await _syncStatusClient.SurveySyncStateAsync(parameters.SurveyId, parameters.SyncType, parameters.IsSuccessful, CancellationToken).ConfigureAwait(false))?.Dispose();
				}  
            }
            catch (Exception)
            {
                // Every exception, cancellation included, ends here with a warning, so the caller
                // never learns whether the report reached the server.
                _log.Warning("Failed to set current sync type on server (server may not support it)");
            }
        }
    }
}
