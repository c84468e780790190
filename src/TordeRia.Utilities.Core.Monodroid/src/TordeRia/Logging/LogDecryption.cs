/*
 * Turns an encrypted binary log back into readable UTF-8 text. The stream is read as a series of
 * records, each introduced by an Int32 token: start and end records hold timestamps, key records
 * hold an RSA-encrypted AES key, and line records hold an AES-CBC encrypted log line with its IV.
 * The decrypted lines and timestamps are joined with newlines and returned as a new in-memory
 * stream.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using TordeRia.DependencyInjection;

namespace TordeRia.Logging
{ 
    [Binding(typeof(ILogDecryption))]
    public class LogDecryption : ILogDecryption
    {
        private readonly IStreamReaderFactory _streamReaderFactory;

        /// <summary>
        /// Record markers, read as Int32 values; any other value aborts decryption.
        /// </summary>
        private const int StartToken = 0x7ffffffe;
        private const int KeyToken = 0x7ffffffd;
        private const int LineToken = 0x7ffffffc;
        private const int EndToken = 0x7ffffffb;

        private readonly byte[] _publicKeyBytes = new byte[] { /* RSA key blob placeholder */ };

        public LogDecryption(IStreamReaderFactory streamReaderFactory)
        {
            Ensure.ArgumentNotNull(streamReaderFactory, "streamReaderFactory");

            _streamReaderFactory = streamReaderFactory;
        }

        public Stream Decrypt(Stream encryptedLog)
        {
            Ensure.ArgumentNotNull(encryptedLog, "encryptedLog");

            // Rewinds so decryption always starts from the first record, which means the stream
            // must support seeking.
            encryptedLog.Position = 0;
            var result = string.Empty;

            using (var rsaProvider = new RSACryptoServiceProvider(2048))
            {
                rsaProvider.ImportCspBlob(_publicKeyBytes);
                using (var reader = _streamReaderFactory.CreateReader(encryptedLog))
                {
                    using (var aesManaged = CreateAesManaged())
                    {
                        // The AES block size is 128 bits, so each line's IV is 16 bytes.
                        var ivSize = aesManaged.BlockSize / 8;
                        byte[] aesKey = null;
                        while (!reader.IsAtEndOfStream)
                        {
                            var token = reader.ReadInt32();
                            switch (token)
                            {
                                case StartToken:
                                    var time = DateTime.FromBinary(reader.ReadInt64());
                                    result += string.Format(CultureInfo.InvariantCulture,
                                        "Logging started at {0}{1}", time, Environment.NewLine);
                                    break;
                                case KeyToken:
                                    // A key record must come before any line record, because each
                                    // line is decrypted with the most recent key; a later key
                                    // record replaces that key for the lines that follow.
                                    var aesKeyLength = reader.ReadInt16();
                                    var enrcyptedAesKey = reader.ReadBytes(aesKeyLength);
                                    // false selects PKCS#1 v1.5 padding rather than OAEP for the
                                    // RSA decryption.
                                    aesKey = rsaProvider.Decrypt(enrcyptedAesKey, false);
                                    break;
                                case LineToken:
                                    var lineLength = reader.ReadInt32();
                                    var iv = reader.ReadBytes(ivSize);
                                    // lineLength counts the IV too: a length of 48 gives 16 IV
                                    // bytes and 32 ciphertext bytes.
                                    var encryptedLine = reader.ReadBytes(lineLength - ivSize);
                                    // A new decryptor is created for each line because every line
                                    // carries its own IV.
                                    var transform = aesManaged.CreateDecryptor(aesKey, iv);
                                    var line = Encoding.UTF8.GetString(transform.TransformFinalBlock(encryptedLine, 0, encryptedLine.Length));
                                    result += string.Format(CultureInfo.InvariantCulture,
                                        "{0}{1}", line, Environment.NewLine);
                                    break;
                                case EndToken:
                                    var finishTime = DateTime.FromBinary(reader.ReadInt64());
                                    result += string.Format(CultureInfo.InvariantCulture,
                                        "Logging finished at {0}{1}", finishTime, Environment.NewLine);
                                    break;
                                default:
                                    // One unrecognized token discards everything decrypted so far,
                                    // since the text is returned only after the whole stream has
                                    // been read.
                                    throw new InvalidDataException("Unknown token");
                            }
                        }
                    }
                }
            }

            return new MemoryStream(Encoding.UTF8.GetBytes(result));
        }

        private static AesManaged CreateAesManaged()
        {
            var aesManaged = new AesManaged();
            // If configuring fails, the instance is disposed before rethrowing; on success the
            // caller owns it and must dispose it.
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
