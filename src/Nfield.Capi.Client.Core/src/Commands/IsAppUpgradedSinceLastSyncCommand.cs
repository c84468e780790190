/*
 * Tells whether the running app version is newer than the version recorded at the signed-in
 * interviewer's last successful full sync. The answer defaults to false. It becomes true only when
 * a user is signed in, such a sync exists and the version comparison holds. Exceptions are logged
 * and reported with CommandStatusCode.Error rather than ServerError.
 */
using System;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("IsAppUpgradedSinceLastSync")]
    public class IsAppUpgradedSinceLastSyncCommand : CommandWithoutParametersBase
    {
        private readonly ILogger _logger;
        private readonly ISyncHistoryRepository _syncHistoryRepository;
        private readonly IApplicationSettings _applicationSettings;

        public IsAppUpgradedSinceLastSyncCommand(
            ILogger logger,
            IApplicationSettings applicationSettings,
            ISyncHistoryRepository syncHistoryRepository)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(applicationSettings, "applicationSettings" );
            Ensure.ArgumentNotNull(syncHistoryRepository, "syncHistoryRepository" );

            _logger = logger.ForContext(GetType());
            _syncHistoryRepository = syncHistoryRepository;
            _applicationSettings = applicationSettings;
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(onComplete, "onComplete");
            try
            {
               
                // False stays the answer both when no user is signed in and when the interviewer
                // has no full sync yet.
                var commandResult = new CommandResult<bool>(false);
                
                if (CurrentUser.Current != null)
                {
                    var lastSuccessfulFullSync = _syncHistoryRepository.GetLastSuccessfulFullSync(CurrentUser.Current.InterviewerId);
                    // The comparison is strict. A sync that recorded an older version than
                    // VersionNumber gives true, and equal versions give false. Unlike
                    // GetSyncHistoryCommand, there is no fallback to a sync stored without an
                    // interviewer.
                    if (lastSuccessfulFullSync != null && _applicationSettings.VersionNumber > lastSuccessfulFullSync.AppVersion)
                    {
                        commandResult = new CommandResult<bool>(true);
                        _logger.Verbose("App was updated since last sync");
                    }
                }

                onComplete.Invoke(commandResult);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "IsAppUpgradedSinceLastSyncCommand exception");
                onComplete.Invoke(new CommandResult(new CommandStatus(CommandStatusCode.Error, exception.Message) ));
            }
        }
    }
}
