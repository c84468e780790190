/*
 * Declares one call that maps an encrypted log stream to a decrypted Stream.
 */
using System.IO;

namespace TordeRia.Logging
{
    public interface ILogDecryption
    {
        Stream Decrypt(Stream encryptedLog);
    }
}
