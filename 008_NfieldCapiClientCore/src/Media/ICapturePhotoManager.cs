/*
 * Captures a photo to a path with an encryption key, with a PhotoQuality overload, and exposes the
 * file extension.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public interface ICapturePhotoManager
    {
        void CapturePhoto(string mediaDestinationFilePath, string encryptKey);
        void CapturePhoto(string mediaDestinationFilePath, string encryptKey, PhotoQuality photoQuality);
        string FileExtension { get; }
    }
}
