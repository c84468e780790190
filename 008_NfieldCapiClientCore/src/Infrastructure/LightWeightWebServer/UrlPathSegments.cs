/*
 * Wraps the segments of a URL path behind an indexer that never throws: an index out of range
 * returns an empty string. A Uri is split by taking AbsolutePath without its leading slash,
 * splitting on '/' and dropping empty pieces. The HasSegment overloads build on that indexer, so
 * callers can check a position or compare its name without checking bounds first.
 */
namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using TordeRia;

    internal class UrlPathSegments : IUrlPathSegments
    {
        /// <summary>
        /// Holds the list reference exactly as it was passed in.
        /// </summary>
        private readonly IList<string> _segments;

        public UrlPathSegments(IList<string> segments)
        {
            Ensure.ArgumentNotNull(segments, "segments");

            this._segments = segments;
        }

        public UrlPathSegments(Uri url)
            : this(ExtractSegmentsFromUrl(url))
        {
        }

        public UrlPathSegments()
            : this(new List<string>())
        {
        }

        public string this[int index]
        {
            get
            {
                // Negative and too-large indexes both give an empty string, never an exception.
                if (index < 0 || index >= this._segments.Count)
                {
                    return string.Empty;
                }

                return this._segments[index];
            }
        }

        public bool HasSegment(int index)
        {
            // False both for an index out of range and for an empty segment.
            return !string.IsNullOrEmpty(this[index]);
        }

        public bool HasSegment(int index, string segmentName)
        {
            // Case-insensitive. An index out of range is compared as "", so it matches only when
            // segmentName is "". A null segmentName gives false.
            return this[index].Equals(segmentName, StringComparison.OrdinalIgnoreCase);
        }

        public IEnumerator<string> GetEnumerator()
        {
            return this._segments.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._segments.GetEnumerator();
        }

        private static IList<string> ExtractSegmentsFromUrl(Uri url)
        {
            Ensure.ArgumentNotNull(url, "url");

            // For example, "/api/surveys//42/" becomes "api/surveys//42/", which splits into
            // "api", "surveys", "", "42", ""; dropping the empty pieces leaves "api", "surveys",
            // "42". Escaped characters such as %20 stay encoded.
            return url.AbsolutePath.Substring(1).Split('/').Where(s => !string.IsNullOrEmpty(s)).ToList();
        }
    }
}
