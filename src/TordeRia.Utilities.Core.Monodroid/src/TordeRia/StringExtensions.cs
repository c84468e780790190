/*
 * String helpers for null and empty defaults, first-letter case changes, substring cuts around a
 * character, regex tests, enum parsing, version checks and conversion to a stream. The methods
 * stand alone except for a few chains. ToLowercaseFirstLetter lowers through ToInvariantLower, the
 * pattern overload of Matches hands off to the Regex overload, and the ToStream overload without
 * an encoding uses UTF-8. Many treat null input as a normal case and return a default instead of
 * throwing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace TordeRia
{
    public static class StringExtensions
    {
        public static string AsStringOrEmpty(this object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        public static string EmptyAsNull(this string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public static string NullAsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : value;
        }

        public static string NullOrEmptyAs(this string value, string nullAlternative)
        {
            return string.IsNullOrEmpty(value) ? nullAlternative : value;
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        public static string ToInvariantLower(this string value)
        {
            // Null becomes empty before lowering, so the result is never null.
            return (value ?? string.Empty).ToLowerInvariant();
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        public static string InitialCaps(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // First letter upper, the rest lower: "hELLO" gives "Hello".
            return value.Substring(0, 1).ToUpperInvariant() + value.Substring(1).ToLowerInvariant();
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        public static string ToLowercaseFirstLetter(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Only the first character changes: "FirstName" gives "firstName".
            return value.Substring(0, 1).ToInvariantLower() + value.Substring(1);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        public static string Capitalize(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Unlike InitialCaps, the rest is left untouched: "hELLO" gives "HELLO".
            return value.Substring(0, 1).ToUpperInvariant() + value.Substring(1);
        }

        public static bool Matches(this string value, string regex)
        {
            // A new Regex is built from the pattern on every call.
            return value.Matches(new Regex(regex));
        }

        public static bool Matches(this string value, Regex regex)
        {
            // A null value or a null regex gives false instead of throwing.
            return value != null && regex != null && regex.IsMatch(value);
        }

        public static string SubstringUntil(this string value, char until)
        {
            if (value == null)
            {
                return null;
            }
            var atPosition = value.IndexOf(until);
            // Cuts before the first occurrence: "user@host" with '@' gives "user". If the
            // character is absent, the whole string is returned.
            return atPosition == -1 ? value : value.Substring(0, atPosition);
        }

        public static string SubstringFrom(this string value, char from)
        {
            if (value == null)
            {
                return null;
            }
            // Keeps the text after the first occurrence: "a=b=c" with '=' gives "b=c". If the
            // character is absent, the whole string is returned.
            return value.IndexOf(from) == -1
                ? value
                : value.Substring(value.IndexOf(from) + 1);
        }

        public static bool OrdinalEquals(this string value, string otherValue)
        {
            return string.Equals(value, otherValue, StringComparison.Ordinal);
        }

        public static T ParseEnum<T>(this string value)
        {
            // Enum.Parse is case-sensitive here and throws for null or an unknown name.
            return (T)Enum.Parse(typeof(T), value);
        }

        public static string FormatInvariant(this string input, params object[] args)
        {
            Ensure.ArgumentNotNull(input, nameof(input));
            return string.Format(CultureInfo.InvariantCulture, input, args);
        }

        public static string ReplaceAll(this string input, string oldValue, string newValue)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            // Replace is repeated until no match remains, so runs collapse: "aaaa" with "aa" to
            // "a" becomes "aa" and then "a".
            while (input.Contains(oldValue))
            {
                input = input.Replace(oldValue, newValue);
            }
            return input;
        }

        public static bool IsVersionAllowed(this string version, Version minimumVersion)
        {
            if (string.IsNullOrEmpty(version))
            {
                return false;
            }
            Version actualVersion;
            // Each 'b' becomes a dot before parsing, so "2.1b3" is compared as 2.1.3. Text that
            // does not parse gives false.
            version = version.Replace('b', '.');
            return Version.TryParse(version, out actualVersion) && actualVersion.CompareTo(minimumVersion) >= 0;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Resposibility of caller to dispose of the returned stream.")]
        public static Stream ToStream(this string input, Encoding encoding)
        {
            var stream = new MemoryStream();
            // leaveOpen is true, so disposing the writer does not close the MemoryStream that is
            // returned.
            using (var writer = new StreamWriter(stream, encoding, 1024, true))
            {
                writer.Write(input);
                writer.Flush();
            }
            // Rewinds so the caller reads from the start of the written bytes.
            stream.Position = 0;
            return stream;
        }

        public static Stream ToStream(this string input)
        {
            return input.ToStream(Encoding.UTF8);
        }

        private static readonly Regex _findWhiteSpace = new Regex(@"\s+", RegexOptions.Compiled);
        public static string RemoveMultipleWhiteSpace(this string source)
        {
            // Whitespace runs, tabs and newlines included, become one space and the ends are
            // trimmed, so " a\t\n b " gives "a b". Null or blank input gives empty.
            return string.IsNullOrWhiteSpace(source) ? string.Empty : _findWhiteSpace.Replace(source, " ").Trim();
        }

        public static bool IsTrue(this string value)
        {
            var result = false;
            // bool.TryParse accepts "true" in any letter case, while null, "yes" or "1" all give
            // false.
            if (bool.TryParse(value, out result))
            {
                return result;
            }

            return false;
        }
    }
}
