/*
 * A CryptoStream whose disposal completes the encrypted output but leaves the wrapped stream open.
 */
using System.IO;
using System.Security.Cryptography;

namespace Nfield.Capi.Client.Core.Utilities
{
    internal class NonClosingCryptoStream : CryptoStream
    {
        public NonClosingCryptoStream(Stream stream, ICryptoTransform transform, CryptoStreamMode mode) : base(stream, transform, mode)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && CanWrite && !HasFlushedFinalBlock)
            {
                FlushFinalBlock();
            }
            // Passing false skips the base disposing path that closes the inner stream; the final
            // block is flushed above first.
            base.Dispose(false);
        }
    }
}
