/*
 * Opens the device's GPS settings screen by resolving an activity starter and a settings intent,
 * then starting that intent as forward navigation. If starting fails, the exception is logged and
 * swallowed, so callers never see it.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Android;
using Nfield.Capi.Client.Core.UI;
using Serilog;

namespace Nfield.Capi.Client.Core
{
    [Binding (typeof (IGpsSettings))]
    public class AndroidGpsSettings : IGpsSettings
    {
        private readonly IDependencyResolver _dependencyResolver;
        private readonly ILogger _log;

        public AndroidGpsSettings(
            IDependencyResolver dependencyResolver, 
            ILogger log)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            Ensure.ArgumentNotNull(log, "log");

            _dependencyResolver = dependencyResolver;
            // Tags every log entry with this class as its source context.
            _log = log.ForContext(GetType());
        }

        public void DisplaySettings()
        {
            // Both services are resolved on each call rather than in the constructor.
            var activityStarter = _dependencyResolver.Resolve<IActivityStarter>();
            var settingsIntent = _dependencyResolver.Resolve<IGpsSettingsIntent>();

            try
            {
                activityStarter.StartActivity(settingsIntent, UserNavigationType.Forward, null);
            }
            catch (global::System.Exception ex)
            {
                _log.Error("Exception displaying GPS settings: {0}", ex);
            }
        }
    }
}
