/*
 * Opens the camera through the manager as soon as the view's surface texture is available; size
 * changes and frame updates are ignored.
 */
using System.Diagnostics.CodeAnalysis;
using Android.Graphics;
using Android.Views;

namespace Nfield.Capi.Client.UI.VideoCapture;

[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
public class SurfaceTextureListener : Java.Lang.Object, TextureView.ISurfaceTextureListener
{
    private readonly ICameraSurfaceManager _cameraSurfaceManager;

    public SurfaceTextureListener(ICameraSurfaceManager cameraSurfaceManager)
    {
        _cameraSurfaceManager = cameraSurfaceManager;
    }

    public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
    {
        _cameraSurfaceManager.OpenCamera();
    }

    public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
    {
    }

    public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
    {
        // Returning true tells the TextureView to release the surface texture itself; the camera
        // is not closed here.
        return true;
    }

    public void OnSurfaceTextureUpdated(SurfaceTexture surface)
    {
    }
    
}
