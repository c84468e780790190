/*
 * Declares signing of ISignable or stream data with a byte-array key, and verification of
 * ISignable, byte-array or stream data against a signature.
 */
using System.IO;

namespace TordeRia.Nfield.Signing
{
    public interface IDataSigner
    {
        byte[] Sign(byte[] key, ISignable data);

        byte[] Sign(byte[] key, Stream data);

        bool Verify(byte[] key, ISignable data, byte[] signature);

        bool Verify(byte[] key, byte[] data, byte[] signature);

        bool Verify(byte[] key, Stream data, byte[] signature);
    }
}
