/*
 * Reports the last successful full sync as a view model, or a null payload when none is found. The
 * lookup is first made for the current interviewer; if that finds nothing, it is repeated with a
 * null interviewer id. Any exception is logged and becomes an Error result.
 */
using System;
using TordeRia;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("GetSyncHistory")]
	public class GetSyncHistoryCommand : CommandWithoutParametersBase
	{
		#region Fields

		private readonly ILogger _logger;
		private readonly ISyncHistoryRepository _syncHistoryRepository;
		private readonly ICurrentUser _currentUser;

		#endregion

		#region Constructors

		public GetSyncHistoryCommand(ILogger logger, ISyncHistoryRepository syncHistoryRepository, ICurrentUser currentUser)
		{
			Ensure.ArgumentNotNull(logger, "logger");
			Ensure.ArgumentNotNull(syncHistoryRepository, "syncHistoryRepository");
			Ensure.ArgumentNotNull(currentUser, "currentUser");

			_logger = logger.ForContext(GetType());
			_syncHistoryRepository = syncHistoryRepository;
			_currentUser = currentUser;
		}

		#endregion

		#region Methods

		protected override void Execute(Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(onComplete, "onComplete");

			try
			{
				// When _currentUser or its InterviewerId is null, both calls pass null, so the
				// same lookup runs twice.
				var syncHistory =
					_syncHistoryRepository.GetLastSuccessfulFullSync(_currentUser?.InterviewerId) ??
					// For backwards compatibility
					_syncHistoryRepository.GetLastSuccessfulFullSync(null);

				// vm stays null when no successful full sync exists; the result is then a success
				// whose payload is null.
				SyncHistoryViewModel vm = null;
				if (syncHistory != null)
				{
					vm = new SyncHistoryViewModel(syncHistory);
				}
				
				onComplete.Invoke(new CommandResult<SyncHistoryViewModel>(vm));
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "GetSurveyListCommand exception");
				onComplete.Invoke(new CommandResult(new CommandStatus(CommandStatusCode.Error, ex.Message)));
			}
		}

		#endregion
	}
}
