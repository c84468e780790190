/*
 * Route data: the URL, its path segments and the parsed HttpMethod value.
 */
using System;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    internal interface IRequestRouteData
    {
        Uri Url { get; }
        IUrlPathSegments UrlPathSegments { get; }
        HttpMethod HttpMethod { get; }
    }
}
