/*
 * Receives capture-session results: a configured session is stored on the manager and started
 * through UpdatePreview, while a failed configuration finishes the activity.
 */
using Android.Hardware.Camera2;

namespace Nfield.Capi.Client.UI.VideoCapture;

public class PreviewCaptureStateCallback : CameraCaptureSession.StateCallback
{
    private readonly ICameraSurfaceManager _cameraSurfaceManager;

    public PreviewCaptureStateCallback(ICameraSurfaceManager cameraSurfaceManager)
    {
        _cameraSurfaceManager = cameraSurfaceManager;
    }

    public override void OnConfigured(CameraCaptureSession session)
    {
        // Stored first because UpdatePreview sends its repeating request through PreviewSession.
        _cameraSurfaceManager.PreviewSession = session;
        _cameraSurfaceManager.UpdatePreview();
    }

    public override void OnConfigureFailed(CameraCaptureSession session)
    {
        if(_cameraSurfaceManager.Activity != null)
            _cameraSurfaceManager.Activity?.Finish();
    }
}
