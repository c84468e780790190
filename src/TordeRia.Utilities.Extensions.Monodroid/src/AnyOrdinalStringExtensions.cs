using System;
using System.Linq;

namespace TordeRia
{
    /// <summary>
    /// Whether a text holds any of several substrings, by ordinal comparison.
    /// </summary>
    public static class AnyOrdinalStringExtensions
    {
        public static bool ContainsAny(this string value, params string[] substrings)
        {
            Ensure.ArgumentNotNull(value, "value");
            return substrings.Any(s => s != null && value.Contains(s, StringComparison.Ordinal));
        }
    }
}
