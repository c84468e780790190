/*
 * Declares a disposable reader that pulls typed numbers, raw bytes and strings from a stream,
 * exposes a settable Position, and can hand out a sub-reader limited to a given length.
 */
namespace System.IO
{
	/// <summary>Extends a reader with helper methods</summary>
	public interface IStreamReader : IDisposable
	{
		byte[] ReadBytes(int numberBytesToRead);
		long ReadInt64();
		double ReadDouble();
        int ReadInt32();
        short ReadInt16();
        byte ReadByte();

		string ReadUnicodeString();

		string ReadToEnd();

		bool IsAtEndOfStream { get; }
		long Position { get; set; }

        IStreamReader GetPartialReader(int lengthFromCurrentPosition);
    }
}
