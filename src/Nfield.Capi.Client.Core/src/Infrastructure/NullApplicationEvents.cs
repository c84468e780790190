/*
 * No-op implementation of IApplicationEvents, registered as a shared binding. Every TrackEvent
 * overload ignores its name, properties, metrics and notification, so code can report events
 * without checking whether tracking exists.
 */
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Infrastructure
{
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield;

    [Binding(typeof(IApplicationEvents), Behavior = BindingBehavior.Shared)]
    internal class NullApplicationEvents : IApplicationEvents
    {
        /// <summary>
        /// Nothing is read, so null names or dictionaries cause no error here.
        /// </summary>
        public void TrackEvent(
            string eventName,
            Dictionary<string, string> properties,
            Dictionary<string, double> metrics)
        {
        }

        public void TrackEvent(string eventName, IDictionary<string, string> properties)
        {
        }

        public void TrackEvent(
            string eventName,
            IDictionary<string, string> customProperties,
            IDictionary<string, double> metrics,
            ITelemetryNotification telemetryNotication)
        {
        }

        public void TrackEvent(
            string eventName,
            IDictionary<string, string> customProperties,
            ITelemetryNotification telemetryNotication)
        {
        }
    }
}
