using System;

namespace TordeRia
{
    /// <summary>
    /// String matching by ordinal (culture-blind, case-sensitive) comparison.
    /// </summary>
    public static class OrdinalStringExtensions
    {
        public static string ReplaceOrdinal(this string value, string oldValue, string newValue)
        {
            Ensure.ArgumentNotNull(value, "value");
            // A null oldValue throws ArgumentNullException and an empty one ArgumentException; a
            // null newValue removes the matches.
            return value.Replace(oldValue, newValue, StringComparison.Ordinal);
        }

        public static bool ContainsSubstring(this string value, string substring)
        {
            Ensure.ArgumentNotNull(value, "value");
            // A null substring throws ArgumentNullException.
            return value.Contains(substring, StringComparison.Ordinal);
        }
    }
}
