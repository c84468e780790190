/*
 * Holds the non-empty path segments of a URL and reads them by position without ever failing on a
 * bad index. An out-of-range position reads as an empty string, so the HasSegment checks can probe
 * any position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TordeRia;

namespace Nfield.Capi.Client.Core.Infrastructure.LightWeightWebServer
{
    internal class UrlPathSegments : IUrlPathSegments
    {
        private readonly IList<string> _segments;

        /// <summary>
        /// Keeps the given list itself rather than a copy, so later changes to that list show
        /// through.
        /// </summary>
        public UrlPathSegments(IList<string> segments)
        {
            Ensure.ArgumentNotNull(segments, nameof(segments));
            _segments = segments;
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
                // Negative or past-the-end indexes return an empty string instead of throwing,
                // e.g. index 2 for /a/b.
                if (index < 0 || index >= _segments.Count)
                {
                    return string.Empty;
                }

                return _segments[index];
            }
        }

        public bool HasSegment(int index)
        {
            return !string.IsNullOrEmpty(this[index]);
        }

        /// <summary>
        /// Case-insensitive; a missing position yields an empty string, so it never matches a
        /// non-empty name.
        /// </summary>
        public bool HasSegment(int index, string segmentName)
        {
            return this[index].Equals(segmentName, StringComparison.OrdinalIgnoreCase);
        }

        public IEnumerator<string> GetEnumerator()
        {
            return _segments.GetEnumerator();
        }

        private static IList<string> ExtractSegmentsFromUrl(Uri url)
        {
            Ensure.ArgumentNotNull(url, nameof(url));

            // For /a//b/ this gives a and b: the leading slash is dropped and empty pieces from
            // doubled or trailing slashes are removed, so a bare / yields no segments.
            return url.AbsolutePath.Substring(1).Split('/').Where(s => !string.IsNullOrEmpty(s)).ToList();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _segments.GetEnumerator();
        }
    }
}
