/*
 * Starts tracking location with an accuracy and auto-stop option; stopping returns the ParaData as
 * a JObject.
 */
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core
{
    public interface ICapiLocationTracker
    {
        void StartLocationTracking(bool autoStop, int requiredAccuracy);
        JObject LastLocationParaData { get; }
        JObject StopLocationTracking();
    }
}
