/*
 * Measures seconds since construction or the last Restart with Android's
 * SystemClock.ElapsedRealtime. That clock counts milliseconds since boot, including sleep, so
 * changes to the wall clock do not affect it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Android.OS;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Interfaces;

namespace Nfield.Capi.Client.Core.Interviewing
{
	[Binding(typeof(IStopwatch))]
	internal class CapiStopwatch : MarshalByRefObject, IStopwatch
	{
		private long _lastElapsedTime;

		public CapiStopwatch()
		{
			this._lastElapsedTime = SystemClock.ElapsedRealtime();
		}

		public double Elapsed
		{
			// Dividing by 1000.0 keeps the fraction: a 1500 ms difference returns 1.5.
			get { return (SystemClock.ElapsedRealtime() - this._lastElapsedTime) / 1000.0; }
		}

		public void Restart()
		{
			this._lastElapsedTime = SystemClock.ElapsedRealtime();
		}

		[SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
