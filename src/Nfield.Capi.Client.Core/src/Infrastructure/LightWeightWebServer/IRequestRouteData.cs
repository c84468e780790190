/*
 * Route data for a request: the URL, indexed path segments, and a method reduced to Post, Get or
 * Unsupported.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Inside this namespace the name HttpMethod means this enum, not System.Net.Http.HttpMethod,
    /// unless fully qualified.
    /// </summary>
    public enum HttpMethod
    {
        Post,

        Get,

        Unsupported
    }

    public interface IRequestRouteData
    {
        Uri Url { get; }

        IUrlPathSegments UrlPathSegments { get;}

        HttpMethod HttpMethod { get; }
    }

    public interface IUrlPathSegments : IEnumerable<string>
    {
        string this[int index] { get; }

        bool HasSegment(int index);

        bool HasSegment(int index, string segmentName);
    }
}
