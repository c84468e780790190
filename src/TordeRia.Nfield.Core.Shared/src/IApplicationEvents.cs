/*
 * Contract for recording a named event together with string properties and numeric metrics, each
 * passed as a dictionary keyed by name.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield
{
    public interface IApplicationEvents
    {
        void TrackEvent(string eventName, Dictionary<string, string> properties, Dictionary<string, double> metrics);
    }
}
