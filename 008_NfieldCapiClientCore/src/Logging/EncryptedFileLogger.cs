/*
 * Writes log lines into a LogFile so that only the holder of a private RSA key can read them. A
 * random AES key is created, encrypted with an RSA public key embedded in the assembly, and
 * written as a key record. Each line is then AES-encrypted under that key with its own IV.
 * Whenever the LogFile reports it has no key, as after it was closed or recycled, a new key is
 * generated and written first, so each file carries the key its entries need.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using TordeRia;
using Nfield.Capi.Client.Core.Infrastructure;

namespace Nfield.Capi.Client.Core.Logging
{
    public class EncryptedFileLogger
    {
        private byte[] _symmetricKey;
        private readonly LogFile _logFile;

        public EncryptedFileLogger(LogFile logFile, bool updateSymmetricKeyAtStart)
        {
            _logFile = logFile;
            
            // When this is false, the first WriteLine writes the key instead, because a new
            // LogFile starts with HasKey false.
            if (updateSymmetricKeyAtStart)
            {
                UpdateSymmetricKey();
            }
        }

        public void WriteLine(string correlationId, int level, string tag, string message)
        {
            if (!_logFile.HasKey)
            {
                UpdateSymmetricKey();
            }

            var messageToWrite = FormatMessage(correlationId, level, tag, message);
            var dataToWrite = EncryptMessage(messageToWrite);
            _logFile.WriteEntry(dataToWrite);
        }

        private void UpdateSymmetricKey()
        {
            GenerateSymmetricKey();
            var keyToWrite = EncryptSymmetricKey();
            _logFile.WriteKey(keyToWrite);
        }

        /// <summary>
        /// The RSA object's own 2048-bit key is replaced by the imported public key blob, and false
        /// selects PKCS#1 v1.5 padding instead of OAEP.
        /// </summary>
        private byte[] EncryptSymmetricKey()
        {
            using (var publicKeyCsp = new RSACryptoServiceProvider(2048))
            {
                var pubicKeyBytes = ResourceLoader.GetEmbeddedResourceBytes(Assembly.GetExecutingAssembly(),"logging-public.key");
                publicKeyCsp.ImportCspBlob(pubicKeyBytes);
                return publicKeyCsp.Encrypt(_symmetricKey, false);
            }
        }

        private byte[] EncryptMessage(string message)
        {
            var iv = GenerateIv();
            var dataToEncrypt = Encoding.UTF8.GetBytes(message);

            using (var aesManaged = CreateAesManaged())
            using (var encryptor = aesManaged.CreateEncryptor(_symmetricKey, iv))
            {
                var encrypted = encryptor.TransformFinalBlock(dataToEncrypt, 0, dataToEncrypt.Length);
                // The output is the 16-byte IV followed by the ciphertext, so a reader splits off
                // the first block as the IV before decrypting.
                var ivPlusEncrypted = new List<byte>(iv);
                ivPlusEncrypted.AddRange(encrypted);

                return ivPlusEncrypted.ToArray();
            }
        }

        private static string FormatMessage(string correlationId, int level, string tag, string message)
        {
            var correlationIdFormatted = correlationId == null
                ? string.Empty
                : StringExtensions.FormatInvariant("[{0}]", correlationId);

            var tagFormatted = tag.IsNullOrEmpty()
                ? string.Empty
                : StringExtensions.FormatInvariant("[{0}]", tag);

            // This produces lines such as "[ 3][<UTC time with milliseconds>][id][Net] text". The
            // level is right-aligned in two characters, and a null correlation id or an empty tag
            // drops its bracket group.
            return StringExtensions.FormatInvariant("[{0,2}][{1}]{2}{3} {4}",
                level,
                DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                correlationIdFormatted,
                tagFormatted,
                message);
        }

        private void GenerateSymmetricKey()
        {
            using (var aesManaged = CreateAesManaged())
            {
                aesManaged.GenerateKey();
                _symmetricKey = aesManaged.Key;
            }
        }

        private static byte[] GenerateIv()
        {
            using (var aesManaged = CreateAesManaged())
            {
                aesManaged.GenerateIV();
                return aesManaged.IV;
            }
        }

        /// <summary>
        /// Every instance is set to 128-bit blocks, CBC and PKCS7, so key generation, IV generation
        /// and encryption agree; the instance is disposed if this configuration throws.
        /// </summary>
        private static AesManaged CreateAesManaged()
        {
            var aesManaged = new AesManaged();
            try
            {
                aesManaged.BlockSize = 128;
                aesManaged.Mode = CipherMode.CBC;
                aesManaged.Padding = PaddingMode.PKCS7;
                return aesManaged;
            }
            catch
            {
                aesManaged.Dispose();
                throw;
            }
        }
    }
}
