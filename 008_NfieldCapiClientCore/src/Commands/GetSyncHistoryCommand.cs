/*
 * Returns the last successful full synchronization as a view model. It prefers the record of the
 * signed-in interviewer and falls back to the record stored without an interviewer. When neither
 * exists, a null view model is passed. Exceptions are logged and reported as ServerError.
 */
using Nfield.Capi.Client.Core.Model;
using System;
using TordeRia;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetSyncHistory")]
    public class GetSyncHistoryCommand : CommandWithoutParametersBase
    {
        readonly ILogger _logger;
        readonly ISyncHistoryRepository _syncHistoryRepository;

        public GetSyncHistoryCommand(ILogger logger, ISyncHistoryRepository syncHistoryRepository)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(syncHistoryRepository, "syncHistoryRepository");
            _logger = logger.ForContext(GetType());
            _syncHistoryRepository = syncHistoryRepository;
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(onComplete, "onComplete");
            try
            {
                // The interviewer-specific lookup runs first, and the null-key lookup runs only
                // when it returns null. CurrentUser.Current is dereferenced directly, so without a
                // signed-in user this throws and the catch turns it into a ServerError result.
                var lastSuccessfulFullSync = _syncHistoryRepository.GetLastSuccessfulFullSync(ClientData.CurrentUser.Current.InterviewerId) ?? _syncHistoryRepository.GetLastSuccessfulFullSync(null);
                SyncHistoryViewModel lastSuccessfulFullSyncViewModel = null;
                if (lastSuccessfulFullSync != null)
                {
                    lastSuccessfulFullSyncViewModel = new SyncHistoryViewModel(lastSuccessfulFullSync);
                }

                // When no sync is found, the result still succeeds, wrapping a null view model.
                onComplete.Invoke(new CommandResult<SyncHistoryViewModel>(lastSuccessfulFullSyncViewModel));
            }
            catch( Exception exception)
            {
                _logger.Error(exception, "GetSurveyListCommand exception");
                onComplete.Invoke(new CommandResult(new CommandStatus(CommandStatusCode.ServerError, exception.Message)));
            }
        }
    }
}
