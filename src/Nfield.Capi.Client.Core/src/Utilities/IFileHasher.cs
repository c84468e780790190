/*
 * Checks, compares and writes a stored hash for a file path.
 */
namespace Nfield.Capi.Client.Core.Utilities
{
    public interface IFileHasher
    {
        bool ExistsFileHash(string filePath);

        bool IsHashChanged(string filePath, string hash);

        void WriteHash(string filePath, string hash);
    }
}
