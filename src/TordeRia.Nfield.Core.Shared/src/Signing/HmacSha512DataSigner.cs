/*
 * Signs and verifies data with HMAC-SHA512, which produces 64-byte signatures. Signable objects
 * are signed through the bytes of their ToSignableData string, while streams and byte arrays are
 * hashed directly. Each Verify recomputes the signature with the same key and compares the two in
 * fixed time.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using TordeRia.DependencyInjection;

namespace TordeRia.Nfield.Signing
{
    /// <summary>
    /// Registered as the IDataSigner implementation. Because the class is internal, other
    /// assemblies reach it only through that interface.
    /// </summary>
    [Binding(typeof(IDataSigner))]
    internal class HmacSha512DataSigner : IDataSigner
    {
        /// <summary>
        /// Both Sign overloads only forward the call; the argument checks happen in
        /// ComputeSignature.
        /// </summary>
        public byte[] Sign(byte[] key, ISignable data)
        {
            return ComputeSignature(key, data);
        }

        public byte[] Sign(byte[] key, Stream data)
        {
            return ComputeSignature(key, data);
        }

        public bool Verify(byte[] key, ISignable data, byte[] signature)
        {
            Ensure.ArgumentNotNull(signature, "signature");
            // The length check inside FixedTimeEquals returns false for a signature of the wrong
            // length. The comparison visits every byte whatever the contents.
            return CryptographicOperations.FixedTimeEquals(ComputeSignature(key, data), signature);
        }

        /// <summary>
        /// The hash consumes the stream, so it must be positioned at the start of the data, and it
        /// cannot be read again without seeking.
        /// </summary>
        public bool Verify(byte[] key, Stream data, byte[] signature)
        {
            Ensure.ArgumentNotNull(signature, "signature");
            return CryptographicOperations.FixedTimeEquals(ComputeSignature(key, data), signature);
        }

        public bool Verify(byte[] key, byte[] data, byte[] signature)
        {
            Ensure.ArgumentNotNull(signature, "signature");
            return CryptographicOperations.FixedTimeEquals(ComputeSignature(key, data), signature);
        }

        /// <summary>
        /// The string is converted with ToBytes rather than through an Encoding object.
        /// </summary>
        private static byte[] ComputeSignature(byte[] key, ISignable data)
        {
            Ensure.ArgumentNotNull(key, "key");
            Ensure.ArgumentNotNull(data, "data");
            var dataAsBytes = ToBytes(data.ToSignableData());

            return ComputeSignature(key, dataAsBytes);
        }

        private static byte[] ComputeSignature(byte[] key, Stream data)
        {
            Ensure.ArgumentNotNull(key, "key");
            Ensure.ArgumentNotNull(data, "data");

            // A new HMACSHA512 is created per call and disposed by the using block, so no hash
            // state is shared between calls. ComputeHash reads from the stream's current position
            // to its end.
            using (var hmac = new HMACSHA512(key))
            {
                return hmac.ComputeHash(data);
            }
        }

        private static byte[] ComputeSignature(byte[] key, byte[] data)
        {
            Ensure.ArgumentNotNull(key, "key");
            Ensure.ArgumentNotNull(data, "data");

            using (var hmac = new HMACSHA512(key))
            {
                return hmac.ComputeHash(data);
            }
        }

        private static byte[] ToBytes(string signableData)
        {
            Ensure.ArgumentNotNull(signableData, "signableData");

            // Two bytes per char, in the machine's native byte order, which matches
            // Encoding.Unicode on little-endian machines. For example, "ab" gives 0x61 0x00 0x62
            // 0x00 there. An empty string gives an empty array, and its HMAC is still computed.
            var bytes = new byte[signableData.Length * sizeof(char)];
            Buffer.BlockCopy(signableData.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }
    }
}
