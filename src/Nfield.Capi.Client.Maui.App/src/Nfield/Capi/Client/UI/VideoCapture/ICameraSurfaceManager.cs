/*
 * Declares the state and steps for an Android Camera2 preview with a MediaRecorder. The state
 * covers the activity, camera device, capture session, texture view and its listener, and a
 * semaphore named for camera open and close.
 */
using Android.Hardware.Camera2;
using Android.Media;

namespace Nfield.Capi.Client.UI.VideoCapture;

public interface ICameraSurfaceManager
{
    Android.App.Activity Activity { get; set; }
    CameraDevice CameraDevice { get; set; }
    CameraCaptureSession PreviewSession { get; set; }
    Java.Util.Concurrent.Semaphore CameraOpenCloseLock { get; set; }
    AutoFitTextureView TextureView { get; set; }
    SurfaceTextureListener SurfaceTextureListener { get; set; }
    MediaRecorder Recorder { get; set; }

    void OpenCamera();
    void CloseCamera();
    void StartPreview();
    void UpdatePreview();
    void ConfigureTransform();
    /// <summary>
    /// The background-thread pair is declared beside the camera steps.
    /// </summary>
    void StartBackgroundThread();
    void StopBackgroundThread();
}
