/*
 * Encrypts and decrypts with either a password or a key. The password forms turn a plain stream
 * into cipher text as a string and back, while the key forms copy between streams, with one async
 * encrypt.
 */
using System.IO;
using System.Threading.Tasks;

namespace Nfield.Capi.Client.Core.Utilities
{
    /// <summary>
    /// Encapsulation of encryption algorithm.
    /// </summary>
    public interface IEncryptionFacade
    {
        string Encrypt(string password, Stream plainStream);

        void Encrypt(string key, Stream plainStream, Stream cipherStream);

        Task EncryptAsync(string key, Stream plainStream, Stream cipherStream);

        Stream Decrypt(string password, string cipherText);

        void Decrypt(string key, Stream cipherStream, Stream plainStream);
    }
}
