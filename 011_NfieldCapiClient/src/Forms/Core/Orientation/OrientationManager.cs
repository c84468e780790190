/*
 * Holds one required interview orientation and turns it into a device orientation lock through the
 * DeviceOrientation plugin. Callers can set the value and apply it at once. They can also set it
 * with immediate false and call ApplyRequiredOrientation later, so the stored field is pending
 * state between those two calls. The class is bound as a singleton, so that pending value is
 * shared by every caller.
 */
using Nfield.Capi.Client.Core.Interviewing;
using Nfield.Capi.Client.Forms.Core.Orientation;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Serilog;

namespace Nfield.Capi.Client.Forms.Core.Orientation
{
    [Binding(typeof(ICapiOrientationProvider), Behavior = BindingBehavior.Singleton)]
    public class OrientationManager : ICapiOrientationProvider
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Starts as portrait, so applying before any set call locks portrait.
        /// </summary>
        private InterviewOrientation _requiredOrientation = InterviewOrientation.Portrait;

        public OrientationManager(ILogger logger)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            _logger = logger.ForContext(GetType());
        }

        public void SetRequiredOrientation(InterviewOrientation orientation, bool immediate)
        {
            // The value is stored even when immediate is false; only the lock itself is deferred.
            _logger.Debug($"Set Required Orientation to:{orientation} immediate:{immediate}");
            _requiredOrientation = orientation;
            if (immediate)
            {
                ApplyRequiredOrientation();
            }
        }

        public void ApplyRequiredOrientation()
        {
            _logger.Debug($"Applying orientation:{_requiredOrientation}");
            switch (_requiredOrientation)
            {
                case InterviewOrientation.Landscape:
                    CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Landscape);
                    break;
                case InterviewOrientation.Any:
                    // Any maps to the plugin's Undefined value rather than to a specific
                    // orientation.
                    CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Undefined);
                    break;
                // Portrait, and any enum value not listed above, both lock portrait.
                default:
                    CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
                    break;
            }
        }
    }
}
