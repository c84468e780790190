/*
 * Describes what a video-capture component exposes: the Camera2 device, the preview session, the
 * texture view, the listener and the recorder it owns, plus operations to open and close the
 * camera, run and resize the preview, and start or stop a background thread.
 */
using Android.App;
using Android.Hardware.Camera2;
using Android.Media;
using Java.Util.Concurrent;

namespace Nfield.Capi.Client.UI.VideoCapture
{
    public interface ICameraSurfaceManager
    {
        Activity Activity { get; set; }
        CameraDevice CameraDevice { get; set; }
        CameraCaptureSession PreviewSession { get; set; }
        /// <summary>
        /// Semaphore exposed for coordinating camera open and close.
        /// </summary>
        Semaphore CameraOpenCloseLock { get; set; }
        AutoFitTextureView TextureView { get; set; }
        SurfaceTextureListener SurfaceTextureListener { get; set; }
        MediaRecorder Recorder { get; set; }

        void OpenCamera();
        void CloseCamera();
        void StartPreview();
        void UpdatePreview();
        void ConfigureTransform();

        void StartBackgroundThread();
        void StopBackgroundThread();
    }
}
