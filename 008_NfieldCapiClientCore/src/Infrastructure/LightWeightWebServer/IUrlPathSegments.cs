/*
 * Enumerable path segments with index access and checks for a segment's presence or name at an
 * index.
 */
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    internal interface IUrlPathSegments : IEnumerable<string>
    {
        string this[int index] { get; }
        bool HasSegment( int index );
        bool HasSegment( int index, string segmentName );
    }
}
