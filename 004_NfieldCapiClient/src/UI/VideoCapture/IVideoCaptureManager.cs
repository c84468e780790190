/*
 * Contract for a Camera2 video capture controller. It exposes the activity, camera device, preview
 * session, open/close semaphore, texture view and MediaRecorder as settable state. It also
 * declares operations to open the camera (optionally at a given size) and close it, to start and
 * update the preview, to transform it to the view size, and to run a background thread.
 */
using Android.Hardware.Camera2;
using Android.Media;
using Java.Util.Concurrent;
using Android.App;

namespace Nfield.Capi.Client.UI.VideoCapture
{
    public interface IVideoCaptureManager
    {
        Activity Activity { get; set; }
        CameraDevice CameraDevice { get; set; }
        CameraCaptureSession PreviewSession { get; set; }

        Semaphore CameraOpenCloseLock { get; set; }

        AutoFitTextureView TextureView { get; set; }
        SurfaceTextureListener SurfaceTextureListener { get; set; }

        MediaRecorder Recorder { get; set; }

        void OpenCamera();
        void OpenCamera(int width, int height);
        void CloseCamera();
        void StartPreview();
        void UpdatePreview();
        void ConfigureTransform(int viewWidth, int viewHeight);
        void StartBackgroundThread();
        void StopBackgroundThread();
    }
}
