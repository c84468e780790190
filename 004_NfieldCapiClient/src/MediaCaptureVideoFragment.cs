/*
 * A fragment that shows a camera preview on a texture view and records video under the file name
 * it is given. OnCreateView sets up the view and an optional overlay image. OnViewCreated builds a
 * CameraSurfaceManager from them plus the event listener. OnResume and OnPause open and close the
 * camera around a background thread. Start, stop, pause and resume act on the manager's recorder
 * and report each outcome through VideoCaptureEventListener, which must be assigned before the
 * view is created.
 */
using Java.Lang;
using Android.OS;
using Android.Runtime;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using Serilog;
using Nfield.Capi.Client.Forms.Core.Logging;
using Nfield.Capi.Client.Media;
using Nfield.Capi.Client.UI.VideoCapture;
using Nfield.Capi.Client.UI.VideoView;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client
{
    public class MediaCaptureVideoFragment : Fragment
    {
        public IVideoCaptureEventListener VideoCaptureEventListener { get; set; }

        private readonly CameraFrameParameters _frameParameters;


        private AutoFitTextureView _textureView;

        private RelativeLayout _overlayView;

        private readonly string _fileName;

        private ICameraSurfaceManager CameraSurfaceManager { get; set; }

        protected ILogger Log { get; private set; }

        public MediaCaptureVideoFragment(
            string fileName,
            CameraFrameParameters frameParameters)
        {
            this.Log = Logger.Instance.ForContext(this.GetType());

            _fileName = fileName;
            _frameParameters = frameParameters;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated without attaching to the container; the host attaches the returned view.
            View view = (inflater?.Inflate(Resource.Layout.fragment_camera_video, container, false));

            _textureView = (AutoFitTextureView)view.FindViewById(Resource.Id.texture);

            // Only use the user selected image to display an overlay
            if (_frameParameters.OverlayImagePath != null)
            {
                // _overlayView stays null when no overlay path is given and is then passed to
                // CameraSurfaceManager as null.
                _overlayView = view.FindViewById<RelativeLayout>(Resource.Id.overlayLayout);
                ImageView overlay = view.FindViewById<ImageView>(Resource.Id.overlayImageView);
                overlay.SetImageURI(_frameParameters.OverlayImagePath);
            }

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // The listener is checked here, so it must be assigned between construction and view
            // creation.
            Ensure.ArgumentNotNull(this.VideoCaptureEventListener, nameof(this.VideoCaptureEventListener));

            if (view != null)
            {
                CameraSurfaceManager = new CameraSurfaceManager(
                    Activity,
                    _fileName,
                    _textureView,
                    _overlayView,
                    _frameParameters,
                    VideoCaptureEventListener);
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            // OnPause undoes these steps in reverse order, closing the camera first and then
            // stopping the thread.
            CameraSurfaceManager.StartBackgroundThread();

            // When the screen is turned off and turned back on, the SurfaceTexture is already
            // available, and "onSurfaceTextureAvailable" will not be called. In that case, we can open
            // a camera and start recording right away
            if (CameraSurfaceManager.TextureView.IsAvailable)
            {
                CameraSurfaceManager.OpenCamera();
            }
            else
            {
                // The manager's listener is attached so the camera is opened when the surface
                // becomes available.
                CameraSurfaceManager.TextureView.SurfaceTextureListener = (TextureView.ISurfaceTextureListener)CameraSurfaceManager.SurfaceTextureListener;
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
            // OnStartRecording is reported only if Start does not throw; an IllegalStateException
            // becomes OnErrorRecording with its message. With no recorder, Start is skipped and
            // OnStartRecording is still reported.
            try
            {
                CameraSurfaceManager.Recorder?.Start();
                VideoCaptureEventListener?.OnStartRecording();
            }
            catch (IllegalStateException e)
            {
                VideoCaptureEventListener?.OnErrorRecording(e.Message);
            }
        }

        public void StopRecordingVideo()
        {
            // Recording ends by closing the camera; the listener is told after the close call
            // returns.
            Log.Debug("Video saved: " + _fileName);
            CameraSurfaceManager.CloseCamera();
            VideoCaptureEventListener?.OnStopRecording();
        }

        public void PauseRecordingVideo()
        {
            // Pause runs only on API level 24 and above. Lower levels leave the recorder untouched
            // and report an error to the listener instead.
            if ((int)Build.VERSION.SdkInt >= 24)
            {
                CameraSurfaceManager.Recorder?.Pause();
                Log.Debug("Video Paused: " + _fileName);
                VideoCaptureEventListener?.OnPauseRecording();
            }
            else
            {
                VideoCaptureEventListener.OnErrorRecording("This device cannot pause the video Recording.");
            }
        }

        public void ResumeRecordingVideo()
        {
            // Same API level 24 gate as pausing; below it the listener receives a resume error.
            if ((int)Build.VERSION.SdkInt >= 24)
            {
                CameraSurfaceManager.Recorder?.Resume();
                Log.Debug("Video Resumed: " + _fileName);
                VideoCaptureEventListener?.OnResumeRecording();
            }
            else
            {
                VideoCaptureEventListener.OnErrorRecording("This device cannot resume the video Recording.");
            }
        }
    }
}
