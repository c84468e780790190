/*
 * Runs Nancy inside its own app domain and exposes a request processor to callers in another
 * domain. Start builds and initialises CapiNancyBootstrapper, takes its engine and wraps it in
 * NancyServiceCrossAppDomainRequestProcessor. RequestProcessor returns null before Start and after
 * Stop. Every method first resolves ILogger from DependencyResolverProvider, so the logger binding
 * must already exist before any of them is called.
 */
using System;
using Nancy;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Infrastructure;
using Nfield.Capi.Client.Core.Interviewing;
using Nfield.Capi.Client.Core.Nancy;
using Serilog;
using TinyIoC;

namespace Nfield.Capi.Client.Core.Nancy
{
    public class NancyServiceImplementation : MarshalByRefObject
    {
        private NancyServiceCrossAppDomainRequestProcessor _requestProcessor;

        public void Start()
        {
            var logger = EnsureLogger();

            logger.Verbose("Starting nancy.");

            logger.Debug("Getting bootstrapper");
            var bootstrapper = new CapiNancyBootstrapper(logger);

            logger.Debug("Initialise bootstrapper");
            bootstrapper.Initialise();

            logger.Debug("Start engine");
            var engine = bootstrapper.GetEngine();

            logger.Debug("Initialize request processor");
            // The processor is the only state this class keeps. The bootstrapper and the engine
            // are held only through it.
            _requestProcessor = new NancyServiceCrossAppDomainRequestProcessor(logger, engine);

            logger.Verbose("Nancy started");
        }

        public ICrossAppDomainRequestProcessor RequestProcessor
        {
            get { return _requestProcessor; }
        }

        public void Stop()
        {
            EnsureLogger().Verbose("Stopping nancy.");
            // Stop only drops the reference to the processor; nothing is disposed here.
            _requestProcessor = null;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public void RemoveCurrentInterview()
        {
            EnsureLogger().Verbose("RemoveCurrentInterview");

            // This resolves from Nancy's own TinyIoC container, not the TordeRia resolver, so
            // Start must have run first.
            var container = TinyIoCContainer.Current;
            var interviewWrapper = container.Resolve<InterviewWrapper>();
            // Setting Interview to null clears the current interview on the wrapper shared through
            // the container.
            interviewWrapper.Interview = null;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        public override object InitializeLifetimeService()
        {
            // Returning null gives an unlimited lease, the same as in NancyServiceAppDomainSetup.
            return null;
        }

        private ILogger EnsureLogger()
        {
            // A new context logger is resolved on every call; it is never cached in a field.
            return DependencyResolverProvider.Current.Resolve<ILogger>().ForContext(GetType());
        }
    }
}
