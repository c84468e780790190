using System;

namespace TordeRia
{
    /// <summary>
    /// Culture-independent string matching for paths, URLs and type names.
    /// </summary>
    public static class StringOrdinalExtensions
    {
        public static string ReplaceOrdinal(this string value, string oldValue, string newValue)
        {
            return value.Replace(oldValue, newValue, StringComparison.Ordinal);
        }

        public static bool ContainsSubstring(this string value, string substring)
        {
            return value != null && value.IndexOf(substring, StringComparison.Ordinal) >= 0;
        }
    }
}
