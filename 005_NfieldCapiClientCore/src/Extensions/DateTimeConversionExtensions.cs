using System;
using System.Globalization;

namespace TordeRia
{
    /// <summary>
    /// Dates are kept in UTC; the databases hand them back without a kind, and the contact and
    /// appointment records carry a local-time text beside each UTC value.
    /// </summary>
    public static class DateTimeConversionExtensions
    {
        /// <summary>
        /// Marks a value without a kind as UTC and converts a local value to UTC, so a value read
        /// and written again keeps the same instant.
        /// </summary>
        public static DateTime ToUtcDatetime(this DateTime dateTime)
        {
            switch (dateTime.Kind)
            {
                case DateTimeKind.Utc:
                    return dateTime;
                case DateTimeKind.Local:
                    return dateTime.ToUniversalTime();
                default:
                    return DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            }
        }

        public static DateTime? ToUtcDatetime(this DateTime? dateTime)
        {
            return dateTime.HasValue ? dateTime.Value.ToUtcDatetime() : (DateTime?)null;
        }

        /// <summary>
        /// The device's local time of a UTC value, e.g. 2012-03-05T15:07:09.
        /// </summary>
        public static string ToLocalTimeString(this DateTime dateTime)
        {
            return dateTime.ToUtcDatetime().ToLocalTime().ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
