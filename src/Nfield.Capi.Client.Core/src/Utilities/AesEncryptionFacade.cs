/*
 * Encrypts and decrypts data with AES in two layouts. In the password layout, PBKDF2 derives the
 * key and IV from a random salt, and the result is Base64 text of HMAC, salt and cipher bytes. In
 * the hex-key layout, a random IV is used and HMAC, IV and cipher bytes are written to a stream.
 * Every encryption output starts with an HMAC-SHA256 value keyed with the AES key. Decryption
 * tries the HMAC layout first and, on any exception, retries the older layout without an HMAC.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Infrastructure;

namespace Nfield.Capi.Client.Core.Utilities
{
    [Binding(typeof(IEncryptionFacade))]
    public class AesEncryptionFacade : IEncryptionFacade
    {
        /// <summary>
        /// Salt size and iteration count are validated in the constructor; key and HMAC sizes are
        /// taken as given.
        /// </summary>
        private readonly int _saltSizeInBits;
        private readonly int _keySizeInBits;
        private readonly int _hmacSizeInBits;
        private readonly int _iterationCount;
        private const int BlockSizeInBits = 128;
        private const PaddingMode Padding = PaddingMode.PKCS7;

        private int SaltSizeInBits => _saltSizeInBits;
        private int SaltSizeInBytes => SaltSizeInBits / 8;
        private int KeySizeInBits => _keySizeInBits;
        private int KeySizeInBytes => KeySizeInBits / 8;
        private int HmacSizeInBytes => _hmacSizeInBits / 8;
        private int IterationCount => _iterationCount;

        /// <summary>
        /// AES initialization vector.
        /// </summary>
        private static int IvSizeInBits => BlockSizeInBits;
        /// <summary>
        /// AES blocks are 128 bits, so the IV is always 16 bytes.
        /// </summary>
        private static int IvSizeInBytes => IvSizeInBits / 8;

        /// <summary>
        /// Defaults are a 96-bit (12-byte) salt, 2000 PBKDF2 iterations and a 256-bit (32-byte)
        /// HMAC. The key size comes from the numeric value of AesKeySize.KeySize256.
        /// </summary>
        public AesEncryptionFacade()
            : this(
                keySizeInBits: AesKeySize.KeySize256,
                saltSizeInBits: 96,
                iterationCount: 2000,
                hmacSizeInBits: 256)
        {
        }

        /// <summary>
        /// Decryption reuses these sizes to split incoming data, so encrypting and decrypting
        /// instances must be built with the same values.
        /// </summary>
        internal AesEncryptionFacade(AesKeySize keySizeInBits, int saltSizeInBits, int iterationCount, int hmacSizeInBits)
        {
            _keySizeInBits = (int) keySizeInBits;
            _hmacSizeInBits = hmacSizeInBits;

            EnsureValidSaltSize(saltSizeInBits);
            _saltSizeInBits = saltSizeInBits;

            EnsureValidPbkdf2IterationCount(iterationCount);
            _iterationCount = iterationCount;
        }

        /// <summary>
        /// Encrypts a <code>plainStream</code> given a <code>password</code>.
        /// </summary>
        /// <param name="password">The password to derive key bytes from.</param>
        /// <param name="plainStream">The plain stream to encrypt.</param>
        /// <returns>Base64 encoded cipher text.</returns>
        public string Encrypt(string password, Stream plainStream)
        {
            Ensure.ArgumentNotNullOrEmptyString(password, nameof(password));
            Ensure.ArgumentNotNull(plainStream, nameof(plainStream));
            
            // This Rfc2898DeriveBytes overload generates a fresh random salt of the given size.
            // The key and then the IV come from consecutive GetBytes calls, so this order must
            // match the decrypt side.
            using (var keyDerivationFunction = new Rfc2898DeriveBytes(password, SaltSizeInBytes, IterationCount))
            {
                var saltBytes = keyDerivationFunction.Salt;
                var keyBytes = keyDerivationFunction.GetBytes(KeySizeInBytes);
                var ivBytes = keyDerivationFunction.GetBytes(IvSizeInBytes);

                using (var tempMemoryStream = new MemoryStream())
                {
                    // The salt is written first so that decryption can re-derive the same key and
                    // IV. For a 20-byte input with the defaults, the output is 32 HMAC + 12 salt +
                    // 32 cipher = 76 bytes, which is 104 Base64 characters.
                    tempMemoryStream.Write(saltBytes, 0, saltBytes.Length);
                    AesEncrypt(keyBytes, ivBytes, plainStream, tempMemoryStream);
                    return Convert.ToBase64String(AddHmacToEncryptedData(keyBytes, tempMemoryStream));
                }
            }
        }

        public void Encrypt(string key, Stream plainStream, Stream cipherStream)
        {
            Ensure.ArgumentNotNull(plainStream, nameof(plainStream));
            Ensure.ArgumentNotNull(cipherStream, nameof(cipherStream));

            // The key must be hex text of exactly the configured key size; a 256-bit key means 64
            // hex characters.
            EnsureValidKey(key);
            byte[] keyBytes = ConvertHexStringToByteArray(key);
            using (var tempStream = new MemoryStream())
            {
                // A new random IV is written ahead of the cipher bytes on each call, giving HMAC,
                // IV, cipher once the HMAC is prepended.
                byte[] ivBytes = GenerateRandomIv();
                tempStream.Write(ivBytes, 0, ivBytes.Length);
                AesEncrypt(keyBytes, ivBytes, plainStream, tempStream);

                byte[] data = AddHmacToEncryptedData(keyBytes, tempStream);

                cipherStream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Uses the same layout as the synchronous overload; only the stream writes and copy are
        /// awaited, while building the HMAC stays synchronous.
        /// </summary>
        public async Task EncryptAsync(string key, Stream plainStream, Stream cipherStream)
        {
            Ensure.ArgumentNotNull(plainStream, nameof(plainStream));
            Ensure.ArgumentNotNull(cipherStream, nameof(cipherStream));

            EnsureValidKey(key);
            byte[] keyBytes = ConvertHexStringToByteArray(key);
            using (var tempStream = new MemoryStream())
            {
                byte[] ivBytes = GenerateRandomIv();
                await tempStream.WriteAsync(ivBytes, 0, ivBytes.Length).ConfigureAwait(false);
                await AesEncryptAsync(keyBytes, ivBytes, plainStream, tempStream).ConfigureAwait(false);

                byte[] data = AddHmacToEncryptedData(keyBytes, tempStream);

                await cipherStream.WriteAsync(data, 0, data.Length).ConfigureAwait(false);
            }
        }
        
        private static void AesEncrypt(byte[] keyBytes, byte[] ivBytes, Stream plainStream, Stream cipherStream)
        {
            using (var aesManaged = CreateAesManaged())
            using (var encryptor = aesManaged.CreateEncryptor(keyBytes, ivBytes))
            using (var cryptoStream = new NonClosingCryptoStream(cipherStream, encryptor, CryptoStreamMode.Write))
            {
                // PKCS7 always pads, so the cipher length is the next multiple of 16 above the
                // input length: 20 bytes give 32, and 16 bytes also give 32.
                plainStream.CopyTo(cryptoStream);
                // FlushFinalBlock must run before the output is used, otherwise the last padded
                // block is missing.
                cryptoStream.FlushFinalBlock();
            }
        }

        private static async Task AesEncryptAsync(byte[] keyBytes, byte[] ivBytes, Stream plainStream, Stream cipherStream)
        {
            using (var aesManaged = CreateAesManaged())
            using (var encryptor = aesManaged.CreateEncryptor(keyBytes, ivBytes))
            using (var cryptoStream = new NonClosingCryptoStream(cipherStream, encryptor, CryptoStreamMode.Write))
            {
                await plainStream.CopyToAsync(cryptoStream).ConfigureAwait(false);
                cryptoStream.FlushFinalBlock();
            }
        }

        /// <summary>
        /// Attempts to decrypt cipherText using both HMAC-enabled and non-HMAC versions
        /// of the decryption process.
        /// </summary>
        /// <param name="password">The password to derive key bytes from.</param>
        /// <param name="cipherText">The base64-encoded cipher text to decrypt.</param>
        /// <returns>The plain stream.</returns>
        public Stream Decrypt(string password, string cipherText)
        {
            Ensure.ArgumentNotNullOrEmptyString(password, nameof(password));
            Ensure.ArgumentNotNullOrEmptyString(cipherText, nameof(cipherText));

            // Any exception from the HMAC path, including a wrapped key error, triggers the legacy
            // attempt; only the legacy path's exception reaches the caller.
            try
            {
                return DecryptWithHmac(password, cipherText);
            }
            catch (Exception)
            {
                return DecryptWithoutHmac(password, cipherText);
            }
        }

        public void Decrypt(string key, Stream cipherStream, Stream plainStream)
        {
            Ensure.ArgumentNotNull(cipherStream, nameof(cipherStream));
            Ensure.ArgumentNotNull(plainStream, nameof(plainStream));

            // Each attempt validates the key through EnsureValidKey, so an invalid key makes both
            // attempts throw ArgumentException and the second one propagates.
            try
            {
                DecryptWithHmac(key, cipherStream, plainStream);
            }
            catch (Exception)
            {
                DecryptWithoutHmac(key, cipherStream, plainStream);
            }
        }

        /// <summary>
        /// HMAC-enabled decryption.
        /// </summary>
        /// <param name="password">The password to derive key bytes from.</param>
        /// <param name="cipherText">The base64-encoded cipher text to decrypt.</param>
        /// <returns>The plain text.</returns>
        private Stream DecryptWithHmac(string password, string cipherText)
        {
            // Layout: the first HmacSizeInBytes bytes are the HMAC, then SaltSizeInBytes of salt,
            // then the cipher bytes; with the defaults that is 32 + 12 + rest.
            var allCipherBytes = Convert.FromBase64String(cipherText);
            var hmacBytes = allCipherBytes.Take(HmacSizeInBytes).ToArray();
            var allBytesPayload = allCipherBytes.Skip(HmacSizeInBytes).ToArray();
            var saltBytes = allBytesPayload.Take(SaltSizeInBytes).ToArray();
            var cipherTextBytes = allBytesPayload.Skip(SaltSizeInBytes).ToArray();
            // The key and then the IV are derived in the same order as in Encrypt, so the same
            // password and salt reproduce both.
            using (var keyDerivationFunction = new Rfc2898DeriveBytes(password, saltBytes, IterationCount))
            {
                byte[] keyBytes = keyDerivationFunction.GetBytes(KeySizeInBytes);
                byte[] ivBytes = keyDerivationFunction.GetBytes(IvSizeInBytes);
                using (var tempMemoryStream = new MemoryStream(cipherTextBytes))
                {
                    // plainStream is not disposed here; ownership passes to the caller, with the
                    // stream rewound to position 0.
                    var plainStream = new MemoryStream();
                    AesDecrypt(keyBytes, ivBytes, hmacBytes, tempMemoryStream, plainStream);
                    plainStream.Position = 0;
                    return plainStream;
                }
            }
        }

        /// <summary>
        /// HMAC-enabled decryption.
        /// </summary>
        private void DecryptWithHmac(string key, Stream cipherStream, Stream plainStream)
        {
            // Check if key is a hex string of correct key size
            EnsureValidKey(key);
            var keyBytes = ConvertHexStringToByteArray(key);
            // Reads the HMAC prefix and then the 16-byte IV; the bytes left in cipherStream are
            // the cipher text.
            byte[] hmacBytes = new byte[HmacSizeInBytes];
            cipherStream.Read(hmacBytes, 0, hmacBytes.Length);
            byte[] ivBytes = new byte[IvSizeInBytes];
            cipherStream.Read(ivBytes, 0, IvSizeInBytes);
            AesDecrypt(keyBytes, ivBytes, hmacBytes, cipherStream, plainStream);
        }

        /// <summary>
        /// Non-HMAC version that is kept for backwards compatibility.
        /// </summary>
        /// <param name="password">The password to derive bytes from.</param>
        /// <param name="cipherText">The base64-encoded cipher text to decrypt.</param>
        /// <returns>The plain text.</returns>
        private Stream DecryptWithoutHmac(string password, string cipherText)
        {
            // The legacy layout has no HMAC: salt first, then the cipher bytes.
            var allCipherBytes = Convert.FromBase64String(cipherText);
            var saltBytes = allCipherBytes.Take(SaltSizeInBytes).ToArray();
            var cipherTextBytes = allCipherBytes.Skip(SaltSizeInBytes).ToArray();
            using (var keyDerivationFunction = new Rfc2898DeriveBytes(password, saltBytes, IterationCount))
            {
                byte[] keyBytes = keyDerivationFunction.GetBytes(KeySizeInBytes);
                byte[] ivBytes = keyDerivationFunction.GetBytes(IvSizeInBytes);
                using (var tempMemoryStream = new MemoryStream(cipherTextBytes))
                {
                    var plainStream = new MemoryStream();

                    // There is no HMAC in previous version of encrypt operations
                    AesDecrypt(keyBytes, ivBytes, null, tempMemoryStream, plainStream);
                    plainStream.Position = 0;
                    return plainStream;
                }
            }
        }

        private void DecryptWithoutHmac(string key, Stream cipherStream, Stream plainStream)
        {
            // Check if key is a hex string of correct key size
            EnsureValidKey(key);
            var keyBytes = ConvertHexStringToByteArray(key);
            // The legacy stream layout is the IV followed by the cipher bytes.
            byte[] ivBytes = new byte[IvSizeInBytes];
            cipherStream.Read(ivBytes, 0, IvSizeInBytes);

            // There is no HMAC in previous version of encrypt operations
            AesDecrypt(keyBytes, ivBytes, null, cipherStream, plainStream);
        }

        private static void AesDecrypt(byte[] keyBytes, byte[] ivBytes, byte[] hmacBytes, Stream cipherStream, Stream plainStream)
        {
            using (var aesManaged = CreateAesManaged())
            using (var decryptor = aesManaged.CreateDecryptor(keyBytes, ivBytes))
            using (var cryptoStream = new NonClosingCryptoStream(cipherStream, decryptor, CryptoStreamMode.Read))
            {
                // If decryption fails, an exception will be thrown
                try
                {
                    // A wrong key usually makes PKCS7 unpadding fail with a CryptographicException
                    // during this copy.
                    cryptoStream.CopyTo(plainStream);
                    if (hmacBytes == null)
                    {
                        // We are running the non-HMAC version, so we won't perform an hmac check
                        return;
                    }
                    var sourceHmacBytes = GetHashHMAC(keyBytes, plainStream);
                    // Do a plain 32 byte comparison
                    if (!hmacBytes.SequenceEqual(sourceHmacBytes))
                    {
                        // A mismatch is raised as a CryptographicException so that the catch below
                        // turns it into the same key error as a padding failure.
                        throw new CryptographicException();
                    }
                }
                catch (CryptographicException cryptographicException)
                {
                    // Only CryptographicException is wrapped; other failures, such as stream
                    // errors, propagate unchanged.
                    throw new EncryptionKeyInvalidException("Encryption key incorrect.", cryptographicException);
                }
            }
        }

        /// <summary>
        /// GenerateIV fills IV with random bytes sized to the 128-bit block, so 16 bytes.
        /// </summary>
        private static byte[] GenerateRandomIv()
        {
            using (var aesManaged = CreateAesManaged())
            {
                aesManaged.GenerateIV();
                return aesManaged.IV;
            }
        }

        /// <summary>
        /// ComputeHash reads the stream from its current position to the end and returns 32 bytes
        /// for HMAC-SHA256.
        /// </summary>
        private static byte[] GetHashHMAC(byte[] key, Stream message)
        {
            using (var hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(message);
            }
        }

        /// <summary>
        /// Returns a new array with the HMAC first and the full contents of cipherStream after it;
        /// ToArray copies all bytes regardless of the stream position.
        /// </summary>
        private static byte[] AddHmacToEncryptedData(byte[] keyBytes, MemoryStream cipherStream)
        {
            var hmacBytes = GetHashHMAC(keyBytes, cipherStream);
            // Create hmac + encrypted data to contain the result of encryption
            var data = new byte[cipherStream.Length + hmacBytes.Length];
            hmacBytes.CopyTo(data, 0);
            cipherStream.ToArray().CopyTo(data, hmacBytes.Length);

            return data;
        }

        /// <summary>
        /// The mode is left at the AesManaged default, CBC; the key size follows from the key bytes
        /// passed to CreateEncryptor or CreateDecryptor.
        /// </summary>
        private static AesManaged CreateAesManaged()
        {
            return new AesManaged { BlockSize = BlockSizeInBits, Padding = Padding };
        }

        private void EnsureValidKey(string key)
        {
            // The expected number of characters in the string is the byte size of the
            // key multiplied by 2, since two chars represent each hex string.
            int expectedNumberOfCharacters = KeySizeInBytes * 2;
            // Tripled braces produce literal braces around the count, for example
            // ^[A-Fa-f0-9]{64}$ for a 32-byte key; both upper and lower case hex digits are
            // accepted.
            var pattern = "^[A-Fa-f0-9]{{{0}}}$".FormatInvariant(expectedNumberOfCharacters);
            if (!Regex.IsMatch(key, pattern))
            {
                throw new ArgumentException(
                    "Key invalid, needs to be {0} character hex string.".FormatInvariant(expectedNumberOfCharacters));
            }
        }

        /// <summary>
        /// Example: 96 passes; 100 fails because it is not a whole number of bytes; 56 fails the
        /// 64-bit minimum.
        /// </summary>
        private static void EnsureValidSaltSize(int saltSizeInBits)
        {
            if(saltSizeInBits % 8 != 0)
            {
                throw new ArgumentException(
                    "Salt size must fit in a non-fractional number of bytes.");
            }
            if (saltSizeInBits < 64)
            {
                throw new ArgumentException("The salt size must be at least 64 bits or larger.");
            }
        }

        private static void EnsureValidPbkdf2IterationCount(int iterationCount)
        {
            if (iterationCount <= 0)
            {
                throw new ArgumentException("PBKDF2 iteration count must be bigger than 0.");
            }
        }

        /// <summary>
        /// Callers validate the key first, so the length is even; for example "0aFF" becomes the
        /// bytes 0x0A and 0xFF.
        /// </summary>
        private static byte[] ConvertHexStringToByteArray(string hex)
        {
            Ensure.ArgumentNotNull(hex, nameof(hex));
            int numberOfChars = hex.Length;
            byte[] bytes = new byte[numberOfChars / 2];
            for (int i = 0; i < numberOfChars; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }
    }
}
