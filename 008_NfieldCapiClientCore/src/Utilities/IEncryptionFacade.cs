/*
 * Contract for encrypting and decrypting with a password between a Stream and a string, or with a
 * key between two streams. Only key-based encryption has an async form.
 */
using System.IO;
using System.Threading.Tasks;

namespace Nfield.Capi.Client.Core.Utilities
{
    public interface IEncryptionFacade
    {
        string Encrypt(string password, Stream plainStream);

        void Encrypt(string key, Stream plainStream, Stream cipherStream);
        
        Task EncryptAsync(string key, Stream plainStream, Stream cipherStream);

        Stream Decrypt(string password, string cipherText);

        void Decrypt(string key, Stream cipherStream,Stream plainStream);
    }
}
