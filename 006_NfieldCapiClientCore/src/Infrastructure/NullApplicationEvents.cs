/*
 * Registered as the singleton IApplicationEvents, it accepts every tracking call and discards the
 * event name, properties and metrics.
 */
using System.Collections.Generic;
using TordeRia.DependencyInjection;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.Infrastructure
{
	[Binding(typeof(IApplicationEvents), Behavior = BindingBehavior.Singleton)]
	internal class NullApplicationEvents : IApplicationEvents
	{
		public void TrackEvent(string eventName, Dictionary<string, string> properties, Dictionary<string, double> metrics)
		{
			// Do nothing
		}
	}
}
