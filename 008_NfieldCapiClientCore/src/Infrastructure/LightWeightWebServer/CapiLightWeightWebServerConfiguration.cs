/*
 * Supplies the lightweight web server's settings: a fixed loopback base address on port 8080, a
 * limit of three concurrent request handlers, and the handler list. The handlers are resolved from
 * the dependency resolver once, in the constructor, so every read of RequestHandlers returns the
 * same handler objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    [Binding(typeof(ILightWeightWebServerConfiguration))]
    internal class CapiLightWeightWebServerConfiguration : ILightWeightWebServerConfiguration
    {
        private readonly Uri _baseAddress;
        private readonly IList<IHttpRequestHandler> _requestHandlers;

        public Uri BaseAddress
        {
            get { return _baseAddress; }
        }

        public int MaxNrOfConcurrentRequestHandlers
        {
            get
            {
                return 3;
            }
        }

        public IList<IHttpRequestHandler> RequestHandlers
        {
            get
            {
                return _requestHandlers;
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Called by dependency resolver")]
        public CapiLightWeightWebServerConfiguration(IDependencyResolver resolver)
        {
            // With the loopback address, only clients on the same machine can reach this base
            // address, and nothing here lets the port be changed.
            _baseAddress = new Uri("http://127.0.0.1:8080");
            
            // If any Resolve call throws, the exception leaves this constructor and the
            // configuration is never built. BetaLegacyRequestHandler appears before
            // StaticAppContentRequestHandler, which also serves app content.
            _requestHandlers = new List<IHttpRequestHandler>
                                   {
                                       resolver.Resolve<CommandProcessorRequestHandler>(),
                                       resolver.Resolve<CommandCallbackRequestHandler>(),
                                       resolver.Resolve<InterviewRequestHandler>(),
                                       resolver.Resolve<EncryptedContentRequestHandler>(),
                                       resolver.Resolve<StaticInterviewContentRequestHandler>(),
                                       resolver.Resolve<BetaLegacyRequestHandler>(),
                                       resolver.Resolve<CancelSyncRequestHandler>(),
                                       resolver.Resolve<StaticAppContentRequestHandler>()
                                   };
        }

    }
}
