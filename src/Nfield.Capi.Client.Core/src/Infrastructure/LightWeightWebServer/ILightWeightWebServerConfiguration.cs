/*
 * Internal server settings: base address, a cap on concurrent request handlers, and the handler
 * list.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System;
    using System.Collections.Generic;

    interface ILightWeightWebServerConfiguration
    {
        Uri BaseAddress { get; }

        int MaxNrOfConcurrentRequestHandlers { get; }

        IList<IHttpRequestHandler> RequestHandlers { get; }
    }
}
