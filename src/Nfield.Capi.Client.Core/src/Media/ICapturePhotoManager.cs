/*
 * Starts photo capture to a destination path, optionally at a PhotoQuality, and receives the
 * capture outcome through PhotoCaptured.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public interface ICapturePhotoManager
    {
        void CapturePhoto(string mediaDestinationFilePath);
        void CapturePhoto(string mediaDestinationFilePath, PhotoQuality photoQuality);
        string FileExtension { get; }
        void PhotoCaptured(bool isSuccess);
    }
}
