/*
 * Formats a DateTime as invariant-culture, second-precision ISO 8601 text ending in a literal Z,
 * without converting the value, so callers pass UTC times.
 */
namespace TordeRia.Nfield
{
    using System;
    using System.Globalization;

    public static class DateTimeExtensions
    {
        public static string ToUtcString(this DateTime dateTime) {
            return dateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }
    }
}
