/*
 * Helpers for reading IDataRecord columns that turn a database NULL into a caller-chosen default
 * or a null, so callers do not need their own IsDBNull checks. Name-based overloads check the
 * name, resolve it with GetOrdinal and delegate to the ordinal overloads. The one-argument
 * overloads delegate with a null or false default. Date readers keep the stored ticks and mark the
 * value as UTC.
 */
using System;
using System.Data;
using Newtonsoft.Json.Linq;
using TordeRia;
using TordeRia.Json;

namespace Nfield.Capi.Client.Core.Extensions
{
    public static class DataRecordExtensions
    {
        public static string GetStringColumn(this IDataRecord reader, int columnOrdinal)
        {
            Ensure.ArgumentNotNull(reader, nameof(reader));
            // A NULL becomes an empty string here, whereas the name-only overload further down
            // returns null for the same column.
            return reader.IsDBNull(columnOrdinal) ? string.Empty : reader.GetString(columnOrdinal);
        }

        public static string GetStringColumn(this IDataRecord reader, int columnOrdinal, string defaultValue)
        {
            Ensure.ArgumentNotNull(reader, nameof(reader));
            return reader.IsDBNull(columnOrdinal) ? defaultValue : reader.GetString(columnOrdinal);
        }

        public static string GetStringColumn(this IDataRecord reader, string columnName, string defaultValue)
        {
            Ensure.ArgumentNotNull(reader, nameof(reader));
            Ensure.ArgumentNotNullOrEmptyString(columnName, nameof(columnName));

            // GetOrdinal throws for a name the record does not contain, so the name must come from
            // the query's column list.
            return GetStringColumn(reader, reader.GetOrdinal(columnName), defaultValue);
        }

        public static int GetInt32Column(this IDataRecord reader, int columnOrdinal, int defaultValue)
        {
            Ensure.ArgumentNotNull(reader, nameof(reader));
            return reader.IsDBNull(columnOrdinal) ? defaultValue : reader.GetInt32(columnOrdinal);
        }

        public static int? GetNullableInt32Column(this IDataRecord reader, int columnOrdinal)
        {
            Ensure.ArgumentNotNull(reader, nameof(reader));
            // With the int? cast, default here is a null int? rather than zero, so NULL and 0 stay
            // distinguishable.
            return reader.IsDBNull(columnOrdinal) ? default : (int?)reader.GetInt32(columnOrdinal);
        }

        public static long? GetNullableInt64Column(this IDataRecord reader, int columnOrdinal)
        {
            Ensure.ArgumentNotNull(reader, nameof(reader));
            // Same pattern as the Int32 reader: NULL gives null, and any stored value is read as a
            // 64-bit integer.
            return reader.IsDBNull(columnOrdinal) ? default : (long?)reader.GetInt64(columnOrdinal);
        }

        public static DateTime GetRequiredDateTimeColumn(this IDataRecord reader, string columnName)
        {
            Ensure.ArgumentNotNull(reader, nameof(reader));
            Ensure.ArgumentNotNullOrEmptyString(columnName, nameof(columnName));

            var ordinal = reader.GetOrdinal(columnName);
            // Unlike GetNullableDateTimeColumn, there is no IsDBNull check, so the caller must
            // know the column always holds a value.
            return reader.GetUtcDateTime(ordinal);
        }

        public static DateTime? GetNullableDateTimeColumn(this IDataRecord reader, string columnName)
        {
            Ensure.ArgumentNotNull(reader, nameof(reader));
            var ordinal = reader.GetOrdinal(columnName);
            return reader.IsDBNull(ordinal) ? default : (DateTime?)reader.GetUtcDateTime(ordinal);
        }

        private static DateTime GetUtcDateTime(this IDataRecord reader, int ordinal)
        {
            // Only the Kind is changed and the ticks are kept; a stored 10:00 comes back as 10:00
            // UTC, not shifted by any local offset.
            return new DateTime(reader.GetDateTime(ordinal).Ticks, DateTimeKind.Utc);
        }

        public static byte[] GetBlobColumn(this IDataRecord reader, int columnOrdinal, byte[] defaultValue)
        {
            Ensure.ArgumentNotNull(reader, nameof(reader));
            if (reader.IsDBNull(columnOrdinal))
            {
                return defaultValue;
            }

            // Calling GetBytes with a null buffer returns the field's total length; a 5-byte blob
            // gives 5, then the second call copies those 5 bytes into the new array.
            var length = (int)reader.GetBytes(columnOrdinal, 0, null, 0, 0);
            var result = new byte[length];
            // A zero-length, non-NULL blob skips the copy and returns an empty array rather than
            // defaultValue.
            if (length > 0)
            {
                reader.GetBytes(columnOrdinal, 0, result, 0, length);
            }

            return result;
        }

        public static byte[] GetBlobColumn(this IDataRecord reader, string columnName, byte[] defaultValue)
        {
            Ensure.ArgumentNotNull(reader, nameof(reader));
            Ensure.ArgumentNotNullOrEmptyString(columnName, nameof(columnName));

            return GetBlobColumn(reader, reader.GetOrdinal(columnName), defaultValue);
        }

        public static int GetInt32(this IDataRecord reader, string columnName)
        {
            Ensure.ArgumentNotNull(reader, nameof(reader));
            Ensure.ArgumentNotNullOrEmptyString(columnName, nameof(columnName));

            return reader.GetInt32(reader.GetOrdinal(columnName));
        }

        public static string GetString(this IDataRecord reader, string columnName)
        {
            Ensure.ArgumentNotNull(reader, nameof(reader));
            Ensure.ArgumentNotNullOrEmptyString(columnName, nameof(columnName));

            return reader.GetString(reader.GetOrdinal(columnName));
        }

        public static bool GetBoolean(this IDataRecord reader, string columnName)
        {
            Ensure.ArgumentNotNull(reader, nameof(reader));
            Ensure.ArgumentNotNullOrEmptyString(columnName, nameof(columnName));

            return reader.GetBoolean(reader.GetOrdinal(columnName));
        }

        public static bool? GetNullableBoolean(this IDataRecord reader, string columnName)
        {
            Ensure.ArgumentNotNull(reader, nameof(reader));
            Ensure.ArgumentNotNullOrEmptyString(columnName, nameof(columnName));
            var ordinal = reader.GetOrdinal(columnName);
            return reader.IsDBNull(ordinal) ? default : (bool?) reader.GetBoolean(ordinal);
        }

        public static JObject GetJsonColumn(this IDataRecord reader, string columnName)
        {
            Ensure.ArgumentNotNull(reader, nameof(reader));
            Ensure.ArgumentNotNullOrEmptyString(columnName, nameof(columnName));
            // Passing null as the default means both NULL and empty text return null instead of
            // being parsed; text that is not a JSON object makes JObject.Parse throw.
            var text = GetStringColumn(reader, columnName, null);
            return !string.IsNullOrEmpty(text) ? JObject.Parse(text) : null;
        }

        public static bool GetBooleanColumn(this IDataRecord reader, string columnName, bool defaultValue)
        {
            Ensure.ArgumentNotNull(reader, nameof(reader));
            Ensure.ArgumentNotNullOrEmptyString(columnName, nameof(columnName));
            var ordinal = reader.GetOrdinal(columnName);
            // The flag is read as an integer, and only positive values count as true: 1 or 2 gives
            // true, while 0 or -1 gives false.
            return reader.IsDBNull(ordinal) ? defaultValue : reader.GetInt32(ordinal) > 0;
        }

        public static string GetStringColumn(this IDataRecord reader, string columnName)
        {
            // This returns null for a NULL column, unlike the ordinal overload without a default,
            // which returns an empty string.
            return reader.GetStringColumn(columnName, null);
        }

        public static byte[] GetBlobColumn(this IDataRecord reader, string columnName)
        {
            // NULL yields null here, whereas an empty stored blob still yields a zero-length
            // array.
            return reader.GetBlobColumn(columnName, null);
        }

        public static bool GetBooleanColumn(this IDataRecord reader, string columnName)
        {
            // A NULL flag reads as false.
            return reader.GetBooleanColumn(columnName, false);
        }
    }
}
