namespace Nfield.Capi.Client.Core.Infrastructure
{
    /// <summary>
    /// Handed along with a tracked event by callers that want to hear about its delivery.
    /// </summary>
    public interface ITelemetryNotification
    {
    }
}
