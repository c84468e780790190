/*
 * Extension methods that read a whole stream into bytes or text, and that write byte arrays and
 * integers to a stream. The integer writers convert with BitConverter and go through
 * WriteByteArray, which wraps any write failure in an IOException that keeps the original as its
 * inner exception.
 */
using System.IO;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using TordeRia;

namespace Nfield.Capi.Client.Core.Utilities
{
    internal static class StreamExtensions
    {
        /// <summary>
        /// A seekable stream is rewound, so its whole content is returned. A non-seekable stream is
        /// read from its current position. The source stays open.
        /// </summary>
        public static byte[] ToByteArray(this Stream sourceStream)
        {
            if (sourceStream.CanSeek)
            {
                sourceStream.Position = 0;
            }

            using (var result = new MemoryStream())
            {
                sourceStream.CopyTo(result);
                return result.ToArray();
            }
        }

        /// <summary>
        /// Disposing the StreamReader also disposes the stream, so the stream is unusable after
        /// this call.
        /// </summary>
        public static string ToString(this Stream stream, Encoding encoding)
        {
            using (var reader = new StreamReader(stream, encoding))
            {
                return reader.ReadToEnd();
            }
        }

        public static void WriteByteArray(this Stream stream, byte[] values)
        {
            Ensure.ArgumentNotNull(stream, nameof(stream));
            Ensure.ArgumentNotNull(values, nameof(values));

            try
            {
                stream.Write(values, 0, values.Length);
            }
            catch (System.Exception e)
            {
                throw new IOException(string.Format(CultureInfo.InvariantCulture, e.Message), e);
            }
        }

        public static async Task WriteByteArrayAsync(this Stream stream, byte[] values)
        {
            Ensure.ArgumentNotNull(stream, nameof(stream));
            Ensure.ArgumentNotNull(values, nameof(values));

            try
            {
                await stream.WriteAsync(values, 0, values.Length).ConfigureAwait(false);
            }
            catch (System.Exception e)
            {
                throw new IOException(string.Format(CultureInfo.InvariantCulture, e.Message), e);
            }
        }

        /// <summary>
        /// BitConverter uses the machine's byte order; on a little-endian device, 1 is written as
        /// 01 followed by seven 00 bytes.
        /// </summary>
        public static void WriteLong(this Stream stream, long value)
        {
            var bytes = System.BitConverter.GetBytes(value);

            WriteByteArray(stream, bytes);
        }

        public static void WriteInt32(this Stream stream, int value)
        {
            var bytes = System.BitConverter.GetBytes(value);

            WriteByteArray(stream, bytes);
        }

        public static void WriteInt16(this Stream stream, short value)
        {
            var bytes = System.BitConverter.GetBytes(value);

            WriteByteArray(stream, bytes);
        }
    }
}
