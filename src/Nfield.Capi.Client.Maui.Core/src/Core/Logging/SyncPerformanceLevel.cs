namespace Nfield.Capi.Client.Maui.Core.Logging;

/// <summary>
/// The names the sync modes are reported under: low, medium and high.
/// </summary>
public enum SyncPerformanceLevel
{
    Basic,
    Standard,
    Performance
}
