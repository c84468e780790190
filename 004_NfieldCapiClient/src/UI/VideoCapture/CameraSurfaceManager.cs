using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Android.Media;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.IO;
using Java.Lang;
using Java.Util;
using Java.Util.Concurrent;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.UI.VideoView;
using Serilog;
using TimeUnit = Java.Util.Concurrent.TimeUnit;
using Log = Serilog.Log;
using Orientation = Android.Content.Res.Orientation;

namespace Nfield.Capi.Client.UI.VideoCapture
{
    /// <summary>
    /// Handles the Camera Preview / Video Record
    /// 
    /// </summary>
    /// <seealso cref="Nfield.Capi.Client.UI.VideoCapture.ICameraSurfaceManager" />
    public class CameraSurfaceManager : ICameraSurfaceManager
    {
        private readonly string _fileName;
        private Size _previewSize;
        private SparseIntArray _orientations;
        private CaptureRequest.Builder _previewBuilder;
        private PreviewCaptureStateCallback _previewCaptureStateCallback;
        private CameraStateCallback _stateListener;
        private Size _videoSize;
        private Android.Util.Range _frameRateRange;
        private HandlerThread _backgroundThread;
        private Handler _backgroundHandler;

        private IVideoCaptureEventListener VideoCaptureEventListener { get; set; }

        /// <summary>
        /// The view that is used to display the Camera Output
        /// </summary>
        /// <value>
        /// The camera texture view.
        /// </value>
        public AutoFitTextureView TextureView { get; set; }

        /// <summary>
        /// The view that is displayed overlying the texture view, where we can draw graffics
        /// </summary>
        private readonly RelativeLayout _overlayView;

        /// <summary>
        /// The parameters describing the size of the texture view and its position in the layout
        /// </summary>
        private readonly Media.CameraFrameParameters _frameParameters;

        /// <summary>
        /// The device of Android System Service that can be queried for information about camera system
        /// </summary>
        private CameraManager _cameraManager;

        /// <summary>
        /// The properties describing a camera device
        /// </summary>
        private CameraCharacteristics _characteristics;

        /// <summary>
        /// Abstraction for the camera hardware device
        /// </summary>
        /// <value>
        /// The camera device.
        /// </value>
        public CameraDevice CameraDevice { get; set; }

        /// <summary>
        /// List of supported sizes for media recorder
        /// </summary>
        private Size[] _availableSurfaceSizes;

        /// <summary>
        /// Id of the front-facing camera
        /// </summary>
        private string _cameraId;


        /// <summary>
        /// Display size of the texture viewer
        /// </summary>
        private Size _textureSize;


        /// <summary>
        /// Session Object to track capture progress and send results to capture callback
        /// </summary>
        /// <value>
        /// The preview session.
        /// </value>
        public CameraCaptureSession PreviewSession { get; set; }

        /// <summary>
        /// Gets or sets the recorder that actually saves the image or video
        /// </summary>
        /// <value>
        /// The recorder.
        /// </value>
        public MediaRecorder Recorder { get; set; }

        /// <summary>
        /// Semaphore that will avoid multiple resources access to the Camera LOck
        /// </summary>
        /// <value>
        /// The camera open close lock.
        /// </value>
        public Semaphore CameraOpenCloseLock { get; set; }

        /// <summary>
        /// Gets or sets the current rotation of the screen on demand.
        /// </summary>
        /// <value>
        /// The current rotation.
        /// </value>
        protected int CurrentRotation { get; set; }

        /// <summary>
        /// Gets a value indicating whether [record video].
        /// </summary>
        /// <value>
        /// <c>true</c> if [record video]; otherwise, <c>false</c>.
        /// </value>
        private bool RecordVideo => !string.IsNullOrEmpty(_fileName);

        public Activity Activity { get; set; }

        public SurfaceTextureListener SurfaceTextureListener { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraSurfaceManager"/> class.
        /// </summary>
        /// <param name="activity">Application activity owning this Surface.</param>
        /// <param name="fileName">The file name for generated video.</param>
        /// <param name="textureView">Surface view that will hold the camera stream.</param>
        /// <param name="overlayView">Additional view that will receive drawing commands</param>
        /// <param name="frameParameters">The camera frame parameters.</param>
        /// <param name="videoCaptureEventListener">The listener of video events.</param>
        public CameraSurfaceManager(Activity activity, string fileName,
            AutoFitTextureView textureView,
            RelativeLayout overlayView,
            Media.CameraFrameParameters frameParameters,
            IVideoCaptureEventListener videoCaptureEventListener)
        {
            Activity = activity;
            _fileName = fileName;
            TextureView = textureView;
            VideoCaptureEventListener = videoCaptureEventListener;
            _overlayView = overlayView;
            _frameParameters = frameParameters;

            // Cached once at construction; both rotation helpers read this value, so a later
            // screen rotation does not change the preview or recorder angles until a new instance
            // is made.
            CurrentRotation = (int)Activity?.WindowManager.DefaultDisplay.Rotation;

            SurfaceTextureListener = new SurfaceTextureListener(this);
            _stateListener = new CameraStateCallback(this);
            _previewCaptureStateCallback = new PreviewCaptureStateCallback(this);
            CameraOpenCloseLock = new Semaphore(1);

            _orientations = new SparseIntArray();
            // Rotation0 maps to 360 rather than 0 so the helpers come out right: recorder hint 360
            // - 90 = 270 and preview rotation 360 - 360 = 0. For Rotation90 they give 0 and 270;
            // for Rotation180, 90 and 180; for Rotation270, 180 and 90.
            _orientations.Append((int) SurfaceOrientation.Rotation0, 360);
            _orientations.Append((int) SurfaceOrientation.Rotation90, 90);
            _orientations.Append((int) SurfaceOrientation.Rotation180, 180);
            _orientations.Append((int) SurfaceOrientation.Rotation270, 270);

            // Must run in the constructor because it sets _textureSize, which OpenCamera and
            // ConfigureTransform read.
            InitTextureView();
        }

        #region Video size / FPS range and resolution

        private const double ScreenPercentageWithoutTopBar = 0.95;

        /// <summary>
        /// Chooses the size of the video recording.
        /// Ideally, We want full HD capture, but the phone is not expected to provide such
        /// resolution, so we'll break it down in smaller progression.
        /// The maximum resolution chosen is 640x480 (which has a nice ration of 4 : 3).
        /// </summary>
        /// <param name="choices">The full hardware supported size capture we can pickup from.</param>
        /// <returns></returns>
        private const int MaxCaptureWidthResolution = 640;

        private static Size ChooseRecordVideoSize(IReadOnlyList<Size> choices)
        {
            foreach (var size in choices)
            {
                // Integer test for 4:3. For example, 640x480 passes because 480 * 4 / 3 = 640. The
                // first matching entry in list order wins, not the largest.
                if (size.Width == size.Height * 4 / 3 &&
                    size.Width <= MaxCaptureWidthResolution &&
                    size.Height <= MaxCaptureWidthResolution)
                    return size;
            }

            Log.Warning(
                $"Couldn't find any suitable video size. Selecting any ratio resolution that has the maximum width: {MaxCaptureWidthResolution}");
            // Second pass accepts any aspect ratio as long as the width is at most 640.
            foreach (var size in choices)
            {
                if (size.Width <= MaxCaptureWidthResolution)
                    return size;
            }

            // Couldn't find anything suitable, return the smallest one in the list.
            return choices[choices.Count - 1];
        }

        // Range of frames per second being captured by the Recorder
        private const int MinCaptureFPSRange = 14;

        /// <summary>
        /// Chooses the range of frames per second
        /// Ideally, we want our recording capture ot be in the full default motion picture video (30 or 60 fps),
        /// but most of the devices does not cope with that, so we'll try to look for the defailt rate.
        /// </summary>
        /// <param name="choices">The hardware supported FPS captures</param>
        /// <returns></returns>
        private static Android.Util.Range ChooseFps(Android.Util.Range[] choices)
        {
            foreach (var range in choices)
            {
                // Range bounds are boxed Java objects and are cast to int before comparing.
                var lower = (int) range.Lower;
                // Minumun bitrate bound
                if (lower < MinCaptureFPSRange && lower < 14000)
                    continue;
                // If we've made it so far, we have a winner bitrate!
                return range;
            }

            Log.Warning("Couldn't find any suitable video FPS range. Selecting minimum fps");
            // Couldn't find anything suitable, return the smallest one in the list.
            return choices[0];
        }

        #endregion

        #region Recorder State

        /// <summary>
        /// Sets up all the media recording and session stuff we need.
        /// </summary>
        private void SetUpMediaRecorder()
        {
            if (Activity == null)
                return;
            Recorder = new MediaRecorder();
            // MediaRecorder setters follow its state order: the source comes before the output
            // format, the format comes before the file, size and encoder, and Prepare is last.
            // Reordering them throws IllegalStateException.
            Recorder.SetVideoSource(VideoSource.Surface);
            Recorder.SetOutputFormat(OutputFormat.Mpeg4);
            Recorder.SetOutputFile(GetNewVideoFile());
            Recorder.SetVideoEncodingBitRate(MaxCaptureBitRate);
            Recorder.SetVideoSize(_videoSize.Width, _videoSize.Height);
            Recorder.SetVideoEncoder(VideoEncoder.H264);
            Recorder.SetOrientationHint(GetRotationInDegreesForRecorder());
            // Capture rate and frame rate both use the 14 fps constant, so recording is neither
            // time-lapse nor slow motion.
            Recorder.SetCaptureRate(MinCaptureFPSRange);
            Recorder.SetVideoFrameRate(MinCaptureFPSRange);
            Recorder.Prepare();
        }

        private const int MaxCaptureBitRate = 1000000;

        /// <summary>
        /// Tries to open a <see cref="CameraDevice"/>.
        /// The result is listened by <see cref="CameraStateCallback"/>.
        /// </summary>
        public void OpenCamera()
        {
            if (Activity == null || Activity.IsFinishing) return;

            _cameraManager = (CameraManager) Activity.GetSystemService(Context.CameraService);

            try
            {
                // Waits at most 2.5 s. On timeout the listener gets the error and the camera is
                // not opened.
                if (!CameraOpenCloseLock.TryAcquire(2500, TimeUnit.Milliseconds))
                {
                    VideoCaptureEventListener.OnErrorRecording("Time out waiting to lock camera opening.");
                    return;
                }

                _cameraId = GetFrontFacingCameraId(_cameraManager);
                if (_cameraId == null)
                {
                    CameraOpenCloseLock.Release();
                    return;
                }
                _characteristics = _cameraManager.GetCameraCharacteristics(_cameraId);

                var characteristics = (StreamConfigurationMap) _characteristics.Get(CameraCharacteristics
                    .ScalerStreamConfigurationMap);

                _availableSurfaceSizes = characteristics.GetOutputSizes(Java.Lang.Class.FromType(typeof(MediaRecorder)));

                // Find out the best aspect from available recording sizes
                _videoSize = ChooseRecordVideoSize(_availableSurfaceSizes);

                var rotation = (int) _frameParameters.PageOrientation;
                // _textureSize must already hold the on-screen frame size, and _videoSize must be
                // chosen first, because it supplies the aspect ratio.
                _previewSize = ChooseOptimalSize(_availableSurfaceSizes,
                    _textureSize.Width,
                    _textureSize.Height,
                    _videoSize,
                    rotation);

                // Inverts the Screen size to render the prtrait format correctly in the Camera TextureView
                if (rotation == (int) Orientation.Landscape)
                {
                    TextureView.SetAspectRatio(_previewSize.Width, _previewSize.Height);
                }
                else
                {
                    TextureView.SetAspectRatio(_previewSize.Height, _previewSize.Width);
                }

                // Fix TextureView aspects
                ConfigureTransform();

                // _frameRateRange is set only when recording, which is also the only case where
                // SetUpCaptureRequestBuilder reads it.
                if (RecordVideo)
                {
                    var range = _characteristics
                        .Get(CameraCharacteristics.ControlAeAvailableTargetFpsRanges)?.ToArray<Android.Util.Range>();
                    _frameRateRange = ChooseFps(range);
                }

                // it should be the last thing to do in the method
                _cameraManager.OpenCamera(_cameraId, _stateListener, null);
            }
            catch (CameraAccessException)
            {
                VideoCaptureEventListener.OnErrorRecording("Cannot access the camera.");
            }
            catch (NullPointerException)
            {
                VideoCaptureEventListener.OnErrorRecording("Null Pointer Exception");
            }
            catch (InterruptedException)
            {
                VideoCaptureEventListener.OnErrorRecording("Interrupted while trying to lock camera opening.");
            }
        }

        /// <summary>
        /// Find out the front facing Camera id
        /// </summary>
        /// <param name="manager">Android device Camera system Service</param>
        /// <returns>Front facing camera ID</returns>
        private string GetFrontFacingCameraId(CameraManager manager)
        {
            foreach (var cameraId in manager.GetCameraIdList())
            {
                var characteristics = manager.GetCameraCharacteristics(cameraId);
                var facing = (int) characteristics.Get(CameraCharacteristics.LensFacing);
                if (facing == (int) LensFacing.Front)
                    return cameraId;
            }

            VideoCaptureEventListener.OnErrorRecording("Could not detect front facing camera");

            // The caller still receives null after the listener has been told.
            return null;
        }

        /// <summary>
        /// Closes the current <see cref="CameraDevice"/>.
        /// </summary>
        public void CloseCamera()
        {
            try
            {
                // Blocks with no timeout, unlike OpenCamera. The finally block releases the permit
                // even when the wait is interrupted.
                CameraOpenCloseLock.Acquire();

                if (CameraDevice != null)
                {
                    CameraDevice.Close();
                    CameraDevice = null;
                }

                // The recorder is released after the camera device is closed and set to null, so a
                // later StartPreview builds a fresh one.
                Recorder?.Release();
                Recorder = null;
            }
            catch (InterruptedException)
            {
                VideoCaptureEventListener.OnErrorRecording("Interrupted while trying to lock camera closing.");
            }
            finally
            {
                CameraOpenCloseLock.Release();
            }
        }

        /// <summary>
        /// Start the <see cref="CameraDevice"/> preview.
        /// </summary>
        /// 
        public void UpdatePreview()
        {
            if (CameraDevice == null)
                return;

            try
            {
                SetUpCaptureRequestBuilder(_previewBuilder);
                var thread = new HandlerThread("CameraPreview");
                thread.Start();
                thread.QuitSafely();
                PreviewSession.SetRepeatingRequest(_previewBuilder.Build(), null, _backgroundHandler);
            }
            catch (CameraAccessException ex)
            {
                ex.PrintStackTrace();
            }
        }

#region TransformView

        public void ConfigureTransform()
        {
            if (Activity == null || _previewSize == null || TextureView == null)
                return;
            using (Matrix matrix = new Matrix())
            using (RectF textureRectF = new RectF(0, 0, _textureSize.Width, _textureSize.Height))
            using (RectF previewRectF = new RectF(0, 0, _previewSize.Height, _previewSize.Width))
            {
                var centerX = textureRectF.CenterX();
                var centerY = textureRectF.CenterY();
                // portrait
                previewRectF.Offset(centerX - previewRectF.CenterX(), centerY - previewRectF.CenterY());

                matrix.SetRectToRect(textureRectF, previewRectF, Matrix.ScaleToFit.Fill);
                // Fills the texture height, taking the larger of the two ratios. For example, a
                // 540x720 texture and 640x480 preview give max(720/480, 720/640) = 1.5.
                var scale = Java.Lang.Math.Max((float) _textureSize.Height / (float) _previewSize.Height,
                    (float) _textureSize.Height / (float) _previewSize.Width);
                matrix.PostScale(scale, scale, centerX, centerY);
                matrix.PostRotate(GetRotationInDegreesForPreview(), centerX, centerY);

                TextureView.SetTransform(matrix);

                // Notify that the texture size has changed
                if (_overlayView != null)
                {
                    // The overlay receives the texture's own layout params and current size, so it
                    // covers exactly the same area.
                    var lp = TextureView.LayoutParameters;
                    lp.Width = TextureView.Width;
                    lp.Height = TextureView.Height;
                    _overlayView.LayoutParameters = lp;
                    _overlayView.RequestLayout();
                }
            }
        }

        private int GetRotationInDegreesForRecorder()
        {
            // Subtracting 90 gives 270, 0, 90 or 180 for rotations 0, 90, 180 and 270.
            return _orientations.Get(CurrentRotation) - 90;
        }

        private int GetRotationInDegreesForPreview()
        {
            return 360 - _orientations.Get(CurrentRotation);
        }
#endregion
        /// <summary>
        /// Find out the best size so that the preview size has the same aspect ratio as
        /// the prefered video image resolution.
        /// From the list choice of slightly smaller size to video recording size.
        /// For our application, we are not expecting the image to be extrmely small.
        /// </summary>
        private static Size ChooseOptimalSize(Size[] choices, int width, int height, Size aspectRatio, int orientation)
        {
            // Collect the supported resolutions that are at lest as big as the preview Surface
            var sizeWidth = width;
            var sizeHeight = height;

            // In portrait the target is compared with width and height swapped. For example, a
            // 720x960 texture is matched against choices at least 960x720.
            if (orientation == (int)Orientation.Portrait)
            {
                sizeWidth = height;
                sizeHeight = width;
            }

            List<Size> bigEnough = new List<Size>();

            int aspectWidth = aspectRatio.Width, aspectHeight = aspectRatio.Height;

            foreach (var option in choices)
            {
                // Integer aspect test against the video size. For a 640x480 video, 1280x960 passes
                // because 1280 * 480 / 640 = 960.
                if (option.Height == option.Width * aspectHeight / aspectWidth &&
                    option.Width >= sizeWidth && option.Height >= sizeHeight)
                {
                    bigEnough.Add(option);
                }
            }

            // Pick the smallest of those, assuming we found any
            if (bigEnough.Count > 0)
            {
                using (var sizesByArea = new CompareSizesByArea())
                {
                    // Picks the smallest area among the choices that are large enough and have the
                    // right ratio.
                    return (Size) Collections.Min(bigEnough, sizesByArea);
                }
            }
            Log.Warning("Couldn't find any suitable preview size");
            // If nothing qualifies, the first choice is used whatever its ratio or size.
            return choices[0];
        }

        /// <summary>
        /// An object that implements Comparator because Collections class cannot receive a lambda function as parameter
        /// </summary>
        /// <seealso cref="Java.Lang.Object" />
        /// <seealso cref="Java.Util.IComparator" />
        private class CompareSizesByArea : Java.Lang.Object, IComparator
        {
            public int Compare(Java.Lang.Object lhs, Java.Lang.Object rhs)
            {
                if (lhs is Size left && rhs is Size right)
                {
                    // We cast here to ensure the multiplications won't overflow
                    return Long.Signum((long) left.Width * left.Height - (long) right.Width * right.Height);
                }

                // Anything that is not a pair of Size objects compares as equal.
                return 0;
            }
        }

        /// <summary>
        /// Starts the camera Preview View
        /// </summary>
        public void StartPreview()
        {
            if (CameraDevice == null || !TextureView.IsAvailable || _previewSize == null)
                return;

            try
            {
                var texture = TextureView.SurfaceTexture;

                // The buffer is sized to the chosen preview size. ConfigureTransform's matrix then
                // maps it onto the view.
                texture.SetDefaultBufferSize(_previewSize.Width, _previewSize.Height);

                var surfaces = new List<Surface>();
                var previewSurface = new Surface(texture);
                surfaces.Add(previewSurface);

                if (RecordVideo)
                {
                    // Prepare must have run before Recorder.Surface is read on the next lines.
                    SetUpMediaRecorder();
                    _previewBuilder = CameraDevice.CreateCaptureRequest(CameraTemplate.Record);
                    var recorderSurface = Recorder.Surface;
                    // The recorder surface has to be both in the session's surface list and a
                    // target of the request, or frames will not reach it.
                    surfaces.Add(recorderSurface);
                    _previewBuilder.AddTarget(previewSurface);
                    _previewBuilder.AddTarget(recorderSurface);

                    // This is raised once the recorder is prepared, before the capture session is
                    // configured.
                    VideoCaptureEventListener?.OnPreparedRecording();
                }
                else
                {
                    _previewBuilder = CameraDevice.CreateCaptureRequest(CameraTemplate.Preview);
                    _previewBuilder.AddTarget(previewSurface);
                }

                // Session results arrive on _backgroundHandler, so StartBackgroundThread must have
                // been called first.
                CameraDevice.CreateCaptureSession(surfaces, _previewCaptureStateCallback, _backgroundHandler);
            }
            catch (CameraAccessException ex)
            {
                ex.PrintStackTrace();
            }
            catch (IOException ex)
            {
                ex.PrintStackTrace();
            }
        }

        private void SetUpCaptureRequestBuilder(CaptureRequest.Builder builder)
        {
            // Camera2 keys take boxed Java values. Only the managed wrapper is disposed after Set.
            using (var builderSet = new Java.Lang.Integer((int) ControlMode.Auto))
            {
                builder.Set(CaptureRequest.ControlMode, builderSet);
            }

            using (var builderSet = new Java.Lang.Integer((int) ControlAEMode.On))
            {
                builder.Set(CaptureRequest.ControlAeMode, builderSet);
            }

            using (var builderSet = new Java.Lang.Integer((int) ControlAFMode.Off))
            {
                builder.Set(CaptureRequest.ControlAfMode, builderSet);
            }

            if (RecordVideo)
            {
                // This is set only when recording, because _frameRateRange is chosen only in that
                // case.
                builder.Set(CaptureRequest.ControlAeTargetFpsRange, _frameRateRange);
            }
        }

        /// <summary>
        /// Starts a background thread and its <see cref="Handler"/>.
        /// </summary>
        public void StartBackgroundThread()
        {
            _backgroundThread = new HandlerThread("CameraBackground");
            _backgroundThread.Start();
            _backgroundHandler = new Handler(_backgroundThread.Looper);
        }

        /// <summary>
        /// Stops the background thread and its <see cref="Handler"/>.
        /// </summary>
        public void StopBackgroundThread()
        {
            // QuitSafely lets messages already queued finish before the looper ends. Join then
            // waits for the thread to exit.
            _backgroundThread.QuitSafely();
            try
            {
                _backgroundThread.Join();
                // The fields are cleared only after a successful join. If the join is interrupted,
                // both fields are kept.
                _backgroundThread = null;
                _backgroundHandler = null;
            }
            catch (InterruptedException e)
            {
                e.PrintStackTrace();
            }
        }

        private string GetNewVideoFile()
        {
            // The Java File is used only to turn _fileName into an absolute path.
            using (var file = new File(_fileName))
                return file.AbsolutePath;
        }
#endregion

#region View Size
        private void InitTextureView()
        {
            using (var availableSize = GetBigger43AvailableSize())
            {
                // Size and Margin are fractions of the 4:3 area. For example, a 1080 width with
                // Size 0.5 gives 540. Convert.ToInt32 rounds halves to even.
                int objectWidth = Convert.ToInt32(availableSize.Width * _frameParameters.Size);
                int objectHeight = Convert.ToInt32(availableSize.Height * _frameParameters.Size);

                int marginWidth = Convert.ToInt32(availableSize.Width * _frameParameters.Margin);
                int marginHeight = Convert.ToInt32(availableSize.Height * _frameParameters.Margin);

                var layoutParams = new RelativeLayout.LayoutParams(objectWidth, objectHeight);
                // The margin is split evenly across both sides. For example, a Margin of 0.1 on
                // 1080 gives 108, so 54 on each side.
                layoutParams.SetMargins(marginWidth / 2, marginHeight / 2, marginWidth / 2, marginHeight / 2);

                switch (_frameParameters.AlignmentVertical)
                {
                    case Alignment.Top:
                        layoutParams.AddRule(LayoutRules.AlignParentTop);
                        break;
                    case Alignment.Bottom:
                        layoutParams.AddRule(LayoutRules.AlignParentBottom);
                        break;
                    case Alignment.Middle:
                        layoutParams.AddRule(LayoutRules.CenterVertical);
                        break;
                }

                switch (_frameParameters.AlignmentHorizontal)
                {
                    case Alignment.Left:
                        layoutParams.AddRule(LayoutRules.AlignParentLeft);
                        break;
                    case Alignment.Right:
                        layoutParams.AddRule(LayoutRules.AlignParentRight);
                        break;
                    case Alignment.Middle:
                        layoutParams.AddRule(LayoutRules.CenterHorizontal);
                        break;
                }

                TextureView.LayoutParameters = layoutParams;

                _textureSize = new Size(objectWidth, objectHeight);
            }
        }

        /// <summary>
        /// Note: This will really return the size that has the biggest width * height,
        /// but height is 3/4 of the width and width is now maximum allowed in layout. 
        ///
        /// </summary>
        /// <returns>A 4:3 radio size which has the same width of the screen</returns>
        private Size GetBigger43AvailableSize()
        {
            var metrics = Activity.Resources.DisplayMetrics;
            var screenResolution = new System.Drawing.Size(metrics.WidthPixels, metrics.HeightPixels);
            // Swaps the screen's width and height when they disagree with the page orientation, so
            // the maths below always sees the page's long side as intended.
            if (_frameParameters.PageOrientation == Orientation.Portrait && screenResolution.Height < screenResolution.Width ||
                _frameParameters.PageOrientation == Orientation.Landscape && screenResolution.Width < screenResolution.Height)
            {
                screenResolution = new System.Drawing.Size(screenResolution.Height, screenResolution.Width);
            }

            if (_frameParameters.PageOrientation == Orientation.Landscape)
            {
                // Only 95% of the height is used, leaving room for the top bar.
                var screenHeightWithoutStatusBar = (int)(screenResolution.Height * ScreenPercentageWithoutTopBar);
                // Divides before multiplying, so the width truncates. For example, a height of
                // 1000 gives 950, then 950 / 3 * 4 = 1264.
                return new Size(screenHeightWithoutStatusBar / 3 * 4, screenHeightWithoutStatusBar);
            }
            else
            {
                // In portrait the full width is kept and the height is 4/3 of it. For example, a
                // 1080 width gives 1080x1440.
                return new Size(screenResolution.Width, screenResolution.Width / 3 * 4);
            }
        }
        #endregion

        #region Dispose

        private bool disposedValue; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call does nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _backgroundHandler?.Dispose();
                    _backgroundThread?.Dispose();
                    _cameraManager?.Dispose();
                    _characteristics?.Dispose();
                    _frameRateRange?.Dispose();
                    _orientations?.Dispose();
                    _overlayView?.Dispose();
                    _previewBuilder?.Dispose();
                    _previewCaptureStateCallback?.Dispose();
                    _previewSize?.Dispose();
                    _stateListener?.Dispose();
                    _textureSize?.Dispose();
                    _videoSize?.Dispose();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
