/*
 * Extension methods that read a typed column from a data record and return a caller-chosen default
 * when the column is DB null, instead of calling a typed getter on a null value. Each checks the
 * record argument first. The blob reader sizes its buffer with a first GetBytes call before
 * copying the bytes.
 */
namespace Nfield.Capi.Client.Core.Repositories

{
    using System.Data;
    using TordeRia;

    public static class DataRecordExtensions
    {
        public static bool GetBooleanColumn(this IDataRecord reader, int columnOrdinal, bool defaultValue)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            return reader.IsDBNull(columnOrdinal) ? defaultValue : reader.GetBoolean(columnOrdinal);
        }

        public static string GetStringColumn(this IDataRecord reader, int columnOrdinal, string defaultValue)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            return reader.IsDBNull(columnOrdinal) ? defaultValue : reader.GetString(columnOrdinal);
        }

        public static int GetInt32Column(this IDataRecord reader, int columnOrdinal, int defaultValue)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            return reader.IsDBNull(columnOrdinal) ? defaultValue : reader.GetInt32(columnOrdinal);
        }

        public static byte[] GetBlobColumn(this IDataRecord reader, int columnOrdinal, byte[] defaultValue)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            if (reader.IsDBNull(columnOrdinal))
            {
                return defaultValue;
            }

            // Calling GetBytes with a null buffer returns the field's length in bytes instead of
            // copying any data.
            var numberOfBytes = (int)reader.GetBytes(columnOrdinal, 0, null, 0, 0);
            var bytesBuffer = new byte[numberOfBytes];

            // An empty non-null blob returns a zero-length array, not the default value.
            if (numberOfBytes > 0)
            {
                reader.GetBytes(columnOrdinal, 0, bytesBuffer, 0, numberOfBytes);
            }

            return bytesBuffer;
        }
    }
}
