using System;
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    /// <summary>
    /// A container object for web server configuration properties
    /// </summary>
    internal interface ILightWeightWebServerConfiguration
    {
        Uri BaseAddress { get; }
        int MaxNrOfConcurrentRequestHandlers { get; }
        /// <summary>
        /// An IList, so handlers keep the order in which they were added.
        /// </summary>
        IList<IHttpRequestHandler> RequestHandlers { get; }
    }
}
