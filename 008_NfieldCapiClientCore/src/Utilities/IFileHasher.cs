/*
 * Contract for comparing a file against a given hash and writing a hash for it.
 */
namespace Nfield.Capi.Client.Core.Utilities
{
    public interface IFileHasher
    {
        bool IsHashChanged(string filePath, string hash);

        void WriteHash(string filePath, string hash);
    }
}
