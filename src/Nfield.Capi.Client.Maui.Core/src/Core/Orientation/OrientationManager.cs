/*
 * Holds the orientation an interview asks for and turns it into a platform orientation request
 * through IEnvironmentFuncs. SetRequiredOrientation records the value and, when immediate is true,
 * applies it at once. Otherwise the value waits until ApplyRequiredOrientation is called, which
 * always re-sends whatever value was stored last. Portrait and Landscape map to the matching
 * request, and every other value maps to Sensor.
 */
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Interviewing;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Nfield.Capi.Client.Maui.Core.Orientation;

[Binding(typeof(ICapiOrientationProvider), Behavior = BindingBehavior.Singleton)]
public class OrientationManager : ICapiOrientationProvider
{
    private readonly ILogger _logger;
    private readonly IEnvironmentFuncs _environmentFuncs;

    /// <summary>
    /// Starts as None, so calling ApplyRequiredOrientation before any SetRequiredOrientation
    /// requests Sensor.
    /// </summary>
    private InterviewOrientation _requiredOrientation = InterviewOrientation.None;

    public OrientationManager(ILogger logger, IEnvironmentFuncs environmentFuncs)
    {
        TordeRia.Ensure.ArgumentNotNull(logger, nameof(logger));
        TordeRia.Ensure.ArgumentNotNull(environmentFuncs, nameof(environmentFuncs));

        _logger = logger.ForContext(GetType());
        _environmentFuncs = environmentFuncs;
    }

    public void SetRequiredOrientation(InterviewOrientation orientation, bool immediate)
    {
        _logger.Debug($"Set Required Orientation to:{orientation} immediate:{immediate}");
        _requiredOrientation = orientation;
        // With immediate false only the field changes, and the device keeps its current
        // orientation until ApplyRequiredOrientation runs.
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
            case InterviewOrientation.Portrait:
                _environmentFuncs.SetRequestedOrientation(AllowedRequestedOrientations.Portrait);
                break;
            case InterviewOrientation.Landscape:
                _environmentFuncs.SetRequestedOrientation(AllowedRequestedOrientations.Landscape);
                break;
            // Covers None and any other enum value, leaving rotation to the device sensor.
            default:
                _environmentFuncs.SetRequestedOrientation(AllowedRequestedOrientations.Sensor);
                break;
        }
    }
}
