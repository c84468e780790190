using System;
using System.Globalization;

namespace TordeRia
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Stored dates are UTC: a value read back without a kind is marked UTC, a local value is
        /// converted.
        /// </summary>
        public static DateTime ToUtcDatetime(this DateTime value)
        {
            switch (value.Kind)
            {
                case DateTimeKind.Local:
                    return value.ToUniversalTime();
                case DateTimeKind.Unspecified:
                    return DateTime.SpecifyKind(value, DateTimeKind.Utc);
                default:
                    return value;
            }
        }

        public static DateTime? ToUtcDatetime(this DateTime? value)
        {
            return value.HasValue ? value.Value.ToUtcDatetime() : (DateTime?)null;
        }

        /// <summary>
        /// The device's local time of a UTC (or unmarked) date as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public static string ToLocalTimeString(this DateTime value)
        {
            return value.ToUtcDatetime().ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
