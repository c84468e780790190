/*
 * Signs the current user out as one fixed sequence. It stops location tracking, blanks the
 * remembered domain and user names, stops automatic sync and then empties its queue, logs the
 * sign-out if a user was known, and resets the current user. The sequence runs once per call on a
 * singleton instance. Each step is awaited before the next starts, so the user is reset only after
 * sync has stopped and been cleared.
 */
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Core.Business
{
    [Binding(typeof(ISignOutFunction), Behavior = BindingBehavior.Singleton)]
    public class SignOutFunction : ISignOutFunction
    {
        private readonly IAutoSyncService _autoSyncService;
        private readonly ILocationManager _locationManager;
        private readonly ISettingsManager _settingsManager;
        private readonly ICurrentUser _currentUser;
        private readonly ILogger _log;

        public SignOutFunction(IAutoSyncService autoSyncService, ILocationManager locationManager, ISettingsManager settingsManager, ILogger log, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(autoSyncService, "autoSyncService");
            Ensure.ArgumentNotNull(locationManager, "locationManager");
            Ensure.ArgumentNotNull(settingsManager, "settingsManager");
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            _autoSyncService = autoSyncService;
            _locationManager = locationManager;
            _settingsManager = settingsManager;
            // The logger is tagged with this class's type so its entries can be told apart.
            _log = log.ForContext(GetType());
            _currentUser = currentUser;
        }

        public async Task<bool> ExecuteAsync()
        {
            // Stop the registered location service
            await _locationManager.StopLocationListener().ConfigureAwait(false);

            // Empty strings are stored rather than removing the keys, so later reads get ""
            // instead of a missing value.
            _settingsManager.SetSetting(SettingKey.LastDomainName, string.Empty);
            _settingsManager.SetSetting(SettingKey.LastUserName, string.Empty);

            // ContinueWith with no options runs ClearQueue after Stop finishes, whether Stop
            // succeeded or faulted. The await observes only the continuation, so it surfaces
            // ClearQueue's errors, not Stop's.
            await _autoSyncService.Stop().ContinueWith(t => _autoSyncService.ClearQueue(), TaskScheduler.Default).ConfigureAwait(false);
            // Logs only when a user name was set, so signing out with no user writes nothing.
            if (_currentUser.UserName != null)
            {
                _log.Information("Signing out user");
            }
            _currentUser.Reset();

            // Reached only if no earlier step threw, and then always true.
            return true;
        }
    }
}
