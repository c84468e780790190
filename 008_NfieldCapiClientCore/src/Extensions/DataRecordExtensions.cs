/*
 * Extension methods on IDataRecord read typed column values by ordinal or by name. Most overloads
 * map DBNull to a caller-supplied default or to null. Date columns are relabelled as UTC, and
 * integer columns can be read as booleans. Name-based overloads look up the ordinal with
 * GetOrdinal, which throws when the column does not exist, and then delegate to the ordinal-based
 * logic.
 */
using System;
using System.Data;
using TordeRia;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Extensions
{
    public static class DataRecordExtensions
    {
        public static string GetStringColumn(this IDataRecord reader, int columnOrdinal, string defaultValue)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            // A DBNull column yields defaultValue, which may itself be null.
            return !reader.IsDBNull(columnOrdinal) ? reader.GetString(columnOrdinal) : defaultValue;
        }

        public static int GetInt32Column(this IDataRecord reader, int columnOrdinal, int defaultValue)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            return !reader.IsDBNull(columnOrdinal) ? reader.GetInt32(columnOrdinal) : defaultValue;
        }

        public static int? GetNullableInt32Column(this IDataRecord reader, int columnOrdinal)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            return !reader.IsDBNull(columnOrdinal) ? reader.GetInt32(columnOrdinal) : (int?)null;
        }

        public static long? GetNullableInt64Column(this IDataRecord reader, int columnOrdinal)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            return !reader.IsDBNull(columnOrdinal) ? reader.GetInt64(columnOrdinal) : (long?)null;
        }

        public static DateTime GetRequiredDateTimeColumn(this IDataRecord reader, string columnName)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            Ensure.ArgumentNotNullOrEmptyString(columnName, "columnName");
            var columnOrdinal = reader.GetOrdinal(columnName);
            // There is no DBNull check here, so a null value is handled however the reader's
            // GetDateTime handles it.
            return reader.GetUtcDateTime(columnOrdinal);
        }

        public static DateTime? GetNullableDateTimeColumn(this IDataRecord reader, string columnName)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            var columnOrdinal = reader.GetOrdinal(columnName);
            // A DBNull column yields an empty DateTime?, never a default date.
            return !reader.IsDBNull(columnOrdinal) ? reader.GetUtcDateTime(columnOrdinal) : new DateTime?();
        }

        private static DateTime GetUtcDateTime(this IDataRecord reader, int ordinal)
        {
            // Only the Kind is changed and the ticks are kept. A stored 10:00 with unspecified
            // kind is read as 10:00 UTC, not converted from local time.
            return new DateTime(reader.GetDateTime(ordinal).Ticks, DateTimeKind.Utc);
        }

        public static byte[] GetBlobColumn(this IDataRecord reader, int columnOrdinal, byte[] defaultValue)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            if (reader.IsDBNull(columnOrdinal))
                return defaultValue;

            // Calling GetBytes with a null buffer returns the field's total length without
            // copying. The second call then fills an array of exactly that size.
            var bufferSize = (int)reader.GetBytes(columnOrdinal, 0, null, 0, 0);
            var result = new byte[bufferSize];
            // A zero-length blob returns an empty array, not defaultValue, which is only used for
            // DBNull.
            if (bufferSize > 0)
            {
                reader.GetBytes(columnOrdinal, 0, result, 0, bufferSize);
            }
            return result;
        }

        public static int GetInt32(this IDataRecord reader, string columnName)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            Ensure.ArgumentNotNullOrEmptyString(columnName, "columnName");
            // These name-based getters have no DBNull handling and rely on the reader's own typed
            // getter.
            return reader.GetInt32(reader.GetOrdinal(columnName));
        }

        public static string GetString(this IDataRecord reader, string columnName)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            Ensure.ArgumentNotNullOrEmptyString(columnName, "columnName");
            return reader.GetString(reader.GetOrdinal(columnName));
        }

        public static bool GetBoolean(this IDataRecord reader, string columnName)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            Ensure.ArgumentNotNullOrEmptyString(columnName, "columnName");
            return reader.GetBoolean(reader.GetOrdinal(columnName));
        }

        public static string GetStringColumn(this IDataRecord reader, string columnName, string defaultValue)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            Ensure.ArgumentNotNullOrEmptyString(columnName, "columnName");
            return reader.GetStringColumn(reader.GetOrdinal(columnName), defaultValue);
        }

        public static string GetRequiredStringColumn(this IDataRecord reader, string columnName)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            Ensure.ArgumentNotNullOrEmptyString(columnName, "columnName");
            return reader.GetString(reader.GetOrdinal(columnName));
        }

        public static JObject GetJsonColumn(this IDataRecord reader, string columnName)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            Ensure.ArgumentNotNullOrEmptyString(columnName, "columnName");
            // Passing null as the default means both DBNull and an empty string give a null
            // JObject. Malformed text makes JObject.Parse throw.
            var jsonString = reader.GetStringColumn(columnName, null);
            return !string.IsNullOrEmpty(jsonString) ? JObject.Parse(jsonString) : null;
        }

        public static byte[] GetBlobColumn(this IDataRecord reader, string columnName, byte[] defaultValue)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            Ensure.ArgumentNotNullOrEmptyString(columnName, "columnName");
            return reader.GetBlobColumn(reader.GetOrdinal(columnName), defaultValue);
        }

        public static bool GetBooleanColumn(this IDataRecord reader, string columnName, bool defaultValue)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            Ensure.ArgumentNotNullOrEmptyString(columnName, "columnName");
            var columnOrdinal = reader.GetOrdinal(columnName);
            // The boolean is stored as an integer, so any positive value is true. For example, 2
            // gives true, while 0 and -1 give false.
            return !reader.IsDBNull(columnOrdinal) ? reader.GetInt32(columnOrdinal) > 0 : defaultValue;
        }
    }
}
