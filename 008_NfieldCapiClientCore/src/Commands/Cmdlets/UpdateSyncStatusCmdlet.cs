/*
 * Reports the outcome of a sync of a given type to the server, either for the whole client or for
 * one survey. A failure to deliver that report is treated as non-fatal.
 */
using TordeRia;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.CmdletParameters;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("UpdateSyncStatus")]
    internal sealed class UpdateSyncStatusCmdlet : CmdletBase<UpdateSyncStatusParameters>
    {
        private readonly IClientSession _clientSession;
        private readonly ILogger _log;

        public UpdateSyncStatusCmdlet(ILogger logProvider, IClientSessionProvider clientSessionProvider)
        {
            Ensure.ArgumentNotNull(logProvider, "logProvider");
            Ensure.ArgumentNotNull(clientSessionProvider, "clientSessionProvider");

            _clientSession = clientSessionProvider.CurrentSession;
            _log = logProvider.ForContext(GetType());
        }

        protected override void Execute(UpdateSyncStatusParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            
            string endpoint;
            // A null or empty survey id selects the client-wide endpoint, e.g.
            // 'SyncStatus?syncType=T&isSuccessful=True'. Otherwise the survey endpoint is used,
            // e.g. 'Survey/s1/SyncStatus/T/?isSuccessful=False'.
            if (string.IsNullOrEmpty(parameters.SurveyId))
                endpoint =
                    "SyncStatus?syncType={0}&isSuccessful={1}".FormatInvariant(parameters.SyncType, parameters.IsSuccessful);
            else
                endpoint =
                    "Survey/{0}/SyncStatus/{1}/?isSuccessful={2}".FormatInvariant(parameters.SurveyId,
                        parameters.SyncType, parameters.IsSuccessful);

            // Any exception from the post is caught and logged only as a warning, so a failed
            // status report never reaches the caller. The posted body is an empty object; all the
            // information travels in the URL.
            try
            {
                _clientSession.PostAsJson<object>(endpoint, new object(), false);
            }
            catch
            {
                _log.Warning("Failed to set current sync type on server (server may not support it)");
            }
        }
    }
}
