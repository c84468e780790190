using System.IO;
using System.Security.Cryptography;

namespace Nfield.Capi.Client.Core.Utilities
{
	/// <summary>
	/// Prevents the closing of the stream when the cryptostream is disposed
	/// </summary>
	internal class NonClosingCryptoStream : CryptoStream
	{
		public NonClosingCryptoStream(Stream stream, ICryptoTransform transform, CryptoStreamMode mode)
			: base(stream, transform, mode) {}

		protected override void Dispose(bool disposing) {
			// Passing false keeps the base class from releasing the inner stream, which the caller
			// still owns.
			base.Dispose(false); // always pass false to the base class!
		}
	}
}
