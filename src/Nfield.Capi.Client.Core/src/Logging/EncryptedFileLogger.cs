/*
 * Writes log lines to a LogFile in encrypted form. Each line is timestamped, encrypted with AES
 * under a session key, and stored as an entry. The session key is encrypted with an RSA public key
 * from an embedded resource and written into the log file as a key record. A new key is made
 * whenever the log file reports that it holds none, which happens after a log file has been closed
 * and rotated.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using TordeRia;
using Nfield.Capi.Client.Core.Infrastructure;

namespace Nfield.Capi.Client.Core.Logging
{
    public class EncryptedFileLogger : IEncryptedFileLogger
    {
        /// <summary>
        /// This AES key is held in memory only. The file holds just its RSA-encrypted form.
        /// </summary>
        private byte[] _symmetricKey;

        private readonly LogFile _logFile;

        public EncryptedFileLogger(LogFile logFile, bool updateSymmetricKeyAtStart)
        {
            _logFile = logFile;
            if (updateSymmetricKeyAtStart)
            {
                UpdateSymmetricKey();
            }
        }

        public void WriteLine(string correlationId, int level, string message)
        {
            // HasKey is false for a new LogFile and again after each close and rename, so the
            // first line in every log file is preceded by a fresh key record.
            if (!_logFile.HasKey)
            {
                UpdateSymmetricKey();
            }

            string line = FormatMessage(correlationId, level, message);
            byte[] encrypted = EncryptMessage(line);
            _logFile.WriteEntry(encrypted);
        }

        private void UpdateSymmetricKey()
        {
            GenerateSymmetricKey();
            byte[] encrypted = EncryptSymmetricKey();
            _logFile.WriteKey(encrypted);
        }

        private byte[] EncryptSymmetricKey()
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                var key = ResourceLoader.GetEmbeddedResourceBytes(Assembly.GetExecutingAssembly(), "logging-public.key");
                rsa.ImportCspBlob(key);
                // The RSA output for a 2048-bit key is 256 bytes, which fits the 16-bit length
                // field in LogFile.WriteKey.
                return rsa.Encrypt(_symmetricKey, fOAEP: false);
            }
        }

        private byte[] EncryptMessage(string message)
        {
            // A new IV is made for every message, so identical lines encrypt to different bytes.
            byte[] iv = GenerateIv();

            byte[] bytesToEncrypt = Encoding.UTF8.GetBytes(message);

            using (var aes = CreateAesManaged())
            using (var encryptor = aes.CreateEncryptor(_symmetricKey, iv))
            {
                byte[] encrypted = encryptor.TransformFinalBlock(bytesToEncrypt,
                                                                 inputOffset: 0,
                                                                 inputCount: bytesToEncrypt.Length);
                // The 16-byte IV (for a 128-bit block) is placed in front of the ciphertext, so a
                // reader can split each entry into IV and data.
                return iv.Concat(encrypted).ToArray();
            }
        }

        private static string FormatMessage(string correlationId, int level, string message)
        {
            var timeString = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            string correlationIdString = correlationId == null ? "[]" : "[{0}]".FormatInvariant(correlationId);
            
            // The level is right-aligned to two characters and a null correlation id gives empty
            // brackets. For example, level 3 without a correlation id yields "[ 3][time][]
            // message".
            return "[{0,2}][{1}]{2} {3}".FormatInvariant(level, timeString, correlationIdString, message);
        }

        private void GenerateSymmetricKey()
        {
            using (var aes = CreateAesManaged())
            {
                aes.GenerateKey();
                _symmetricKey = aes.Key;
            }
        }

        private static byte[] GenerateIv()
        {
            using (var aes = CreateAesManaged())
            {
                aes.GenerateIV();
                return aes.IV;
            }
        }

        /// <summary>
        /// If a setting throws, the instance is disposed before the exception is rethrown, so no
        /// AES object is left undisposed.
        /// </summary>
        private static AesManaged CreateAesManaged()
        {
            var aes = new AesManaged();
            try
            {
                aes.BlockSize = 128;
                aes.Padding = PaddingMode.PKCS7;
                return aes;
            }
            catch
            {
                aes.Dispose();
                throw;
            }
        }
    }
}
