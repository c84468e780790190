/*
 * Shows the camera preview and drives video recording for a host that implements the capture
 * listener. The constructor keeps the output file name and frame parameters. OnCreateView finds
 * the texture view and, when an overlay image is given, the overlay container. OnViewCreated hands
 * these and the listener to a CameraSurfaceManager, which every later call goes through. OnResume
 * and OnPause bracket the camera's open period, and the Start, Stop, Pause and Resume methods act
 * on the manager's recorder and report each outcome through the listener.
 */
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using TordeRia;
using Nfield.Capi.Client.Maui.Core.Logging;
using Nfield.Capi.Client.Media;
using Nfield.Capi.Client.UI.VideoCapture;
using Serilog;
using _Microsoft.Android.Resource.Designer;
using View = Android.Views.View;

namespace Nfield.Capi.Client;

public class MediaCaptureVideoFragment : Fragment
{
    private readonly CameraFrameParameters _frameParameters;
    private AutoFitTextureView _textureView;
    /// <summary>
    /// Assigned only in OnCreateView when an overlay image path is set; otherwise it stays null and
    /// is passed to the CameraSurfaceManager as null.
    /// </summary>
    private RelativeLayout _overlayView;
    private readonly string _fileName;

    public UI.VideoView.IVideoCaptureEventListener VideoCaptureEventListener { get; set; }
    private ICameraSurfaceManager CameraSurfaceManager { get; set; }

    protected ILogger Log { get; private set; }

    public MediaCaptureVideoFragment(string fileName, CameraFrameParameters frameParameters)
    {
        Log = Logger.Instance.ForContext(GetType());
        _fileName = fileName;
        _frameParameters = frameParameters;
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        // attachToRoot is false, so the returned view is not added to the container here.
        View view = inflater?.Inflate(Resource.Layout.MediaCaptureVideoFragment, container, false);
        _textureView = (AutoFitTextureView)view.FindViewById(Resource.Id.texture);
        if (_frameParameters.OverlayImagePath != null)
        {
            _overlayView = view.FindViewById<RelativeLayout>(Resource.Id.container_img);
            ImageView image = view.FindViewById<ImageView>(Resource.Id.overlay);
            image.SetImageURI(_frameParameters.OverlayImagePath);
        }

        return view;
    }

    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        // The listener must be assigned before the view is created, because the manager below
        // receives it at construction; MediaPlayerActivity sets it right after constructing the
        // fragment.
        Ensure.ArgumentNotNull(VideoCaptureEventListener, "VideoCaptureEventListener");

        if (view != null)
        {
            CameraSurfaceManager = new CameraSurfaceManager(Activity, _fileName, _textureView, _overlayView, _frameParameters, VideoCaptureEventListener);
        }
    }

    public override void OnResume()
    {
        base.OnResume();
        // The background thread is started before the camera can be opened below, and OnPause
        // stops it only after closing the camera, the reverse order.
        CameraSurfaceManager.StartBackgroundThread();
        // When the screen is turned off and turned back on, the SurfaceTexture is already
        // available, and "onSurfaceTextureAvailable" will not be called. In that case, we can open
        // a camera and start preview from here (otherwise, we wait until the surface is ready in
        // the SurfaceTextureListener).
        if (CameraSurfaceManager.TextureView.IsAvailable)
        {
            CameraSurfaceManager.OpenCamera();
        }
        else
        {
            CameraSurfaceManager.TextureView.SurfaceTextureListener = CameraSurfaceManager.SurfaceTextureListener;
        }
    }

    public override void OnPause()
    {
        CameraSurfaceManager.CloseCamera();
        CameraSurfaceManager.StopBackgroundThread();
        base.OnPause();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }

    public void StartRecordingVideo()
    {
        try
        {
            // Recorder may be null before the camera is ready; in that case no recording starts
            // and an error is reported instead of OnStartRecording.
            var recorder = CameraSurfaceManager.Recorder;
            if (recorder == null)
            {
                VideoCaptureEventListener?.OnErrorRecording("The camera is not ready to record.");
                return;
            }
            // Start can throw IllegalStateException, which the catch below passes to the listener
            // as a recording error instead of OnStartRecording.
            recorder.Start();
            VideoCaptureEventListener?.OnStartRecording();
        }
        catch (Java.Lang.IllegalStateException e)
        {
            VideoCaptureEventListener?.OnErrorRecording(e.Message);
        }
    }

    public void StopRecordingVideo()
    {
        // Stopping here means closing the camera through the manager and then telling the
        // listener; the logged name is the one given to the constructor.
        Log.Debug($"Video saved: {_fileName}");
        CameraSurfaceManager.CloseCamera();

        VideoCaptureEventListener?.OnStopRecording();
    }

    public void PauseRecordingVideo()
    {
        // Pausing needs API level 24 (N) or later; older devices get an error through the listener
        // instead.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
        {
            CameraSurfaceManager.Recorder?.Pause();
            Log.Debug($"Video Paused: {_fileName}");
            VideoCaptureEventListener?.OnPauseRecording();
        }
        else
        {
            VideoCaptureEventListener.OnErrorRecording("This device cannot pause the video Recording.");
        }
    }

    public void ResumeRecordingVideo()
    {
        if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
        {
            // Same API level check as pausing; a null recorder is skipped, but the listener is
            // still told that recording resumed.
            CameraSurfaceManager.Recorder?.Resume();
            Log.Debug($"Video Resumed: {_fileName}");
            VideoCaptureEventListener?.OnResumeRecording();
        }
        else
        {
            VideoCaptureEventListener.OnErrorRecording("This device cannot resume the video Recording.");
        }
    }
}
