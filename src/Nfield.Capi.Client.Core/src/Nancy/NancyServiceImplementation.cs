using System;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Infrastructure;
using Serilog;
using Nancy;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Nancy
{
    public class NancyServiceImplementation : MarshalByRefObject
    {
        private NancyServiceCrossAppDomainRequestProcessor _requestProcessor;

        /// <summary>
        /// Builds the bootstrapper and engine, then the request processor; RequestProcessor is null
        /// until this finishes and again after Stop.
        /// </summary>
        public void Start()
        {
            var log = DependencyResolverProvider.Aux.Resolve<ILogger>().ForContext(this.GetType());
            log.Verbose("Starting nancy.");
            
            log.Debug("Getting bootstrapper");
            var bootstrapper = new CapiNancyBootstrapper(log);
            
            log.Debug("Initialise bootstrapper");
            // The engine can only be taken from the bootstrapper after initialisation.
            bootstrapper.Initialise();
            
            log.Debug("Start engine");
            var engine = bootstrapper.GetEngine();

            log.Debug("Initialize request processor");
            this._requestProcessor = new NancyServiceCrossAppDomainRequestProcessor(log, engine);
            log.Verbose("Nancy started");
        }

        public ICrossAppDomainRequestProcessor RequestProcessor
        {
            get { return this._requestProcessor; }
        }

        public void Stop()
        {
            var log = DependencyResolverProvider.Aux.Resolve<ILogger>().ForContext(this.GetType());
            log.Verbose("Stopping nancy.");
            // Stop only drops the processor reference; the engine is not disposed here.
            _requestProcessor = null;
        }
        
        /// <summary>
        /// A null lease keeps this instance alive in the main domain for as long as callers in
        /// other domains reference it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            // This seems to be what is needed to ensure that our instance
            // remains forever in the main app domain. Alternatively, there
            // might be something that determines the life time by
            // inspecting this object before, but returning null should
            // be fine.
            return null;
        }
    }
}
