/*
 * Signs the current user out. It cancels the shared sync token, stops the location listener,
 * blanks the stored last domain and user names, stops auto sync and then clears its queue. Finally
 * it resets the current user and completes with OK. The command's own cancellation token is
 * ignored, so once started these steps run to the end unless one of them throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TordeRia;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("SignOut", runAsync: true)]
	public class SignOutCommand : CommandWithoutParametersBaseAsync
	{
				#region Fields

		private readonly IAutoSyncService _autoSyncService;
		private readonly ILocationManager _locationManager;
		private readonly ISettingsManager _settingsManager;
		private readonly ICurrentUser _currentUser;
		private readonly ILogger _log;

		#endregion
		
		#region Constructors

		public SignOutCommand(IAutoSyncService autoSyncService, ILocationManager locationManager, ISettingsManager settingsManager, ILogger log, ICurrentUser currentUser)
		{
			Ensure.ArgumentNotNull(autoSyncService, "autoSyncService");
			Ensure.ArgumentNotNull(locationManager, "locationManager");
			Ensure.ArgumentNotNull(settingsManager, "settingsManager");
			Ensure.ArgumentNotNull(log, "log");
			Ensure.ArgumentNotNull(currentUser, "currentUser");

			_autoSyncService = autoSyncService;
			_locationManager = locationManager;
			_settingsManager = settingsManager;
			_log = log.ForContext(GetType());
			_currentUser = currentUser;
		}
		#endregion
		#region Methods
		protected override async Task ExecuteAsync(Action<CommandResult> onComplete, CancellationToken cancellationToken)
		{
			Unused.Parameter(cancellationToken);

			// Called through SyncCancellationToken rather than an injected service, so it affects
			// whatever sync work observes that token, not only work started by this command.
			SyncCancellationToken.CancelSyncToken();

			await _locationManager.StopLocationListener().ConfigureAwait(false);

			// Remove client identification data
			_settingsManager.SetSetting(SettingKey.LastDomainName, string.Empty);
			_settingsManager.SetSetting(SettingKey.LastUserName, string.Empty);

			// Stop action should finish before clearing queue, otherwise it may wait for the element added by clear queue
			await _autoSyncService.Stop().ContinueWith(taskStop =>
			{
				_autoSyncService.ClearQueue();
			}, TaskScheduler.Default).ConfigureAwait(false);

			// The sign-out log line is written only when a user name is known. The check comes
			// before Reset, which runs in every case.
			if (_currentUser.UserName != null)
			{
				_log.Information("Signing out user");
			}
			_currentUser.Reset();
			// The null-conditional call tolerates a null callback, since this method does not
			// check onComplete with Ensure.
			onComplete?.Invoke(CommandResult.Ok);
		}
		#endregion
	}
}
