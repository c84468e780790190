// Stands in for Nancy's RequestStream: the request body as a seekable stream.
using System.IO;

namespace Nancy.IO
{
    public class RequestStream : Stream
    {
        private readonly Stream _inner;

        private RequestStream(Stream inner)
        {
            _inner = inner;
        }

        public static RequestStream FromStream(Stream stream)
        {
            if (stream.CanSeek)
            {
                return new RequestStream(stream);
            }

            var copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            return new RequestStream(copy);
        }

        public override bool CanRead => _inner.CanRead;

        public override bool CanSeek => _inner.CanSeek;

        public override bool CanWrite => false;

        public override long Length => _inner.Length;

        public override long Position
        {
            get => _inner.Position;
            set => _inner.Position = value;
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);

        public override long Seek(long offset, SeekOrigin origin) => _inner.Seek(offset, origin);

        public override void SetLength(long value) => throw new System.NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new System.NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
