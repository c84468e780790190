/*
 * Hands out one stopwatch per factory instance. The stopwatch is built from the injected
 * environment functions on the first CreateStopWatch call and reused on every later call, whatever
 * audit-log context is passed. The factory derives from MarshalByRefObject, so callers in another
 * AppDomain reach this same instance and its stopwatch through a proxy.
 */
using System;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Interfaces;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(IStopwatchFactory))]
    // The Stopwatch object currently needs to exist over multiple AppDomains, as a shared instance.
    internal class StopwatchFactory : MarshalByRefObject, IStopwatchFactory
    {
        private IStopwatch _stopWatch;
        private readonly FormsInterfaces.IEnvironmentFuncs _environmentFuncs;

        public StopwatchFactory(FormsInterfaces.IEnvironmentFuncs environmentFuncs)
        {
            Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");

            _environmentFuncs = environmentFuncs;
        }

        private IStopwatch StopWatch
        {
            get
            {
                // The ?? assignment creates the CapiStopwatch only on first access and stores it,
                // so every caller receives the same object.
                return _stopWatch ?? (_stopWatch = new CapiStopwatch(_environmentFuncs));
            }
        }

        public IStopwatch CreateStopWatch(InterviewAuditLogState context)
        {
            Unused.Parameter(context);
            return StopWatch;
        }

        public override object InitializeLifetimeService()
        {
            // In .NET remoting, a null lease means the object never expires, so cross-AppDomain
            // proxies to this shared factory stay valid for the life of the domain.
            return null;
        }
    }
}
