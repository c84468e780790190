/*
 * Receives camera device open, disconnect and error events and passes them to the
 * ICameraSurfaceManager, which stores the device and starts preview. Each event releases the
 * open/close lock that OpenCamera took before asking to open.
 */
using Android.Hardware.Camera2;

namespace Nfield.Capi.Client.UI.VideoCapture;

internal class CameraStateCallback : CameraDevice.StateCallback
{
    private readonly ICameraSurfaceManager _cameraSurfaceManager;

    public CameraStateCallback(ICameraSurfaceManager cameraSurfaceManager)
    {
        _cameraSurfaceManager = cameraSurfaceManager;
    }

    public override void OnOpened(CameraDevice camera)
    {
        _cameraSurfaceManager.CameraDevice = camera;
        _cameraSurfaceManager.StartPreview();
        // The permit is given back only after the device is stored and preview started, so a
        // waiting CloseCamera then finds the device.
        _cameraSurfaceManager.CameraOpenCloseLock.Release();

        if (_cameraSurfaceManager.TextureView != null)
            _cameraSurfaceManager.ConfigureTransform();
    }

    public override void OnDisconnected(CameraDevice camera)
    {
        _cameraSurfaceManager.CameraOpenCloseLock.Release();
        camera?.Close();
        _cameraSurfaceManager.CameraDevice = null;
    }

    public override void OnError(CameraDevice camera, [Android.Runtime.GeneratedEnum] CameraError error)
    {
        _cameraSurfaceManager.CameraOpenCloseLock.Release();
        camera?.Close();
        _cameraSurfaceManager.CameraDevice = null;
        // Unlike a disconnect, an error also ends the hosting activity.
        _cameraSurfaceManager.Activity?.Finish();
    }
} 
