/*
 * Measures elapsed time from the environment's realtime counter and restarts the measurement on
 * request, so the interview engine gets time from the platform's clock.
 */
using System;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Interfaces;
using Nfield.Capi.Client.Core.FormsInterfaces;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(IStopwatch))]
    internal class CapiStopwatch : MarshalByRefObject, IStopwatch
    {
        /// <summary>
        /// This is the counter reading at construction or at the last Restart, and Elapsed measures
        /// from it.
        /// </summary>
        private long _lastElapsedTime;
        private readonly IEnvironmentFuncs _environmentFuncs;

        public CapiStopwatch(IEnvironmentFuncs environmentFuncs)
        {
            Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");
            _environmentFuncs = environmentFuncs;
            _lastElapsedTime = _environmentFuncs.ElapsedRealtime();
        }

        public double Elapsed
        {
            get
            {
                // The counter difference is divided by 1000.0. For example, a difference of 2500
                // gives 2.5.
                return (_environmentFuncs.ElapsedRealtime() - _lastElapsedTime) / 1000.0;
            }
        }

        public void Restart()
        {
            _lastElapsedTime = _environmentFuncs.ElapsedRealtime();
        }

        /// <summary>
        /// A null lease keeps a remote proxy to this stopwatch valid for its whole lifetime.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
