namespace Nfield.Capi.Client.Core.Utilities
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Threading.Tasks;

    using TordeRia;

    /// <summary>
    /// Extension methods for <see cref="Stream"/>.
    /// </summary>
    internal static class StreamExtensions
    {
        #region Public Methods

        /// <summary>
        /// Converts the entire contents to a byte array, starting at the beginning.
        /// </summary>
        /// <param name="sourceStream">The source stream.</param>
        /// <returns>Bytes read from the stream.</returns>
        public static byte[] ToByteArray(this Stream sourceStream)
        {
            // Streams that cannot seek are copied from their current position, not from the start.
            if (sourceStream.CanSeek)
            {
                sourceStream.Position = 0;
            }

            using (var memoryStream = new MemoryStream())
            {
                sourceStream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Converts the entire contents to a string with the specified encoding.
        /// </summary>
        /// <param name="stream">The source.</param>
        /// <param name="encoding">The encoding.</param>
        /// <returns>The string representation of the stream</returns>
        public static string ToString(this Stream stream, System.Text.Encoding encoding)
        {
            // Disposing the reader also closes the source stream, so the stream cannot be used
            // after this call.
            using (var reader = new StreamReader(stream, encoding))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Writes the specified array of bytes to the stream.
        /// </summary>
        /// <param name="stream">The source.</param>
        /// <param name="values">The block of data to write.</param>
        public static void WriteByteArray(this Stream stream, byte[] values)
        {
            Ensure.ArgumentNotNull(stream, "stream");
            Ensure.ArgumentNotNull(values, "values");

            // Every write failure is wrapped in an IOException with the same message, so callers
            // only need to catch IOException.
            try
            {
                stream.Write(values, 0, values.Length);
            }
            catch (Exception e)
            {
                throw new IOException(string.Format(CultureInfo.CurrentCulture, e.Message), e);
            }
        }

        /// <summary>
        /// Writes the specified array of bytes to the stream.
        /// </summary>
        /// <param name="stream">The source.</param>
        /// <param name="values">The block of data to write.</param>
        public static async Task WriteByteArrayAsync(this Stream stream, byte[] values)
        {
            Ensure.ArgumentNotNull(stream, "stream");
            Ensure.ArgumentNotNull(values, "values");

            try
            {
                await stream.WriteAsync(values, 0, values.Length);
            }
            catch (Exception e)
            {
                throw new IOException(string.Format(CultureInfo.CurrentCulture, e.Message), e);
            }
        }

        /// <summary>
        /// Writes the specified 64-bit integer value to this instance of the stream.
        /// </summary>
        /// <param name="stream">The source.</param>
        /// <param name="value">The value.</param>
        public static void WriteLong(this Stream stream, long value)
        {
            // The bytes follow the machine's byte order, as BitConverter gives them, so readers
            // must use the same order. A long is 8 bytes, an int 4 and a short 2.
            var buffer = BitConverter.GetBytes(value);
            stream.WriteByteArray(buffer);
        }

        /// <summary>
        /// Writes the specified 32-bit integer value to this instance of the stream.
        /// </summary>
        /// <param name="stream">The source.</param>
        /// <param name="value">The value.</param>
        public static void WriteInt32(this Stream stream, int value)
        {
            var buffer = BitConverter.GetBytes(value);
            stream.WriteByteArray(buffer);
        }

        /// <summary>
        /// Writes the specified 16-bit integer value to this instance of the stream.
        /// </summary>
        /// <param name="stream">The source.</param>
        /// <param name="value">The value.</param>
        public static void WriteInt16(this Stream stream, short value)
        {
            var buffer = BitConverter.GetBytes(value);
            stream.WriteByteArray(buffer);
        }

        #endregion
    }
}
