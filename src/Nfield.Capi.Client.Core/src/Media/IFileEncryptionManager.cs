/*
 * EncryptAndSaveFile takes a final path and a temp path, and DecryptFile returns a string.
 * GetTempFilePath builds a temp path from a media path and an extension.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public interface IFileEncryptionManager
    {
        void EncryptAndSaveFile(string filePath, string tempFilePath);

        void ClearFiles(string filePath);

        void DeleteFile(string filePath);

        string DecryptFile(string filePath);

        bool FileExists(string filePath);

        string GetTempFilePath(string mediaPath, string fileExtension);
    }
}
