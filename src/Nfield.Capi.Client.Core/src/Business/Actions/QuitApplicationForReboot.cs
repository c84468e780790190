/*
 * Quits the application after first writing the current user's password into settings under
 * SettingKey.Password. It runs as one singleton. The constructor checks every dependency against
 * null, and the logger is scoped to this type.
 */
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Core.Business.Actions
{
    [Binding(typeof(IQuitApplicationForReboot), Behavior = BindingBehavior.Singleton)]
    public class QuitApplicationForReboot : IQuitApplicationForReboot
    {
        private readonly ILogger _logger;
        private readonly ICurrentUser _currentUser;
        private readonly ISettingsManager _settingsManager;
        private readonly IEnvironmentFuncs _environmentFuncs;

        public QuitApplicationForReboot(
            ILogger logger,
            ICurrentUser currentUser,
            ISettingsManager settingsManager,
            IEnvironmentFuncs environmentFuncs)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            Ensure.ArgumentNotNull(settingsManager, "settingsManager");
            Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");

            _logger = logger.ForContext(GetType());
            _currentUser = currentUser;
            _settingsManager = settingsManager;
            _environmentFuncs = environmentFuncs;
        }

        public void Execute()
        {
            _logger.Debug("Exit application for reboot");
            // The password is written before QuitApplication is called, so the value is already in
            // settings when the quit request is made.
            _settingsManager.SetSetting(SettingKey.Password, _currentUser.Password);
            _environmentFuncs.QuitApplication();
        }
    }
}
