/*
 * Records video from the front camera through Camera2 into a MediaRecorder while showing a live
 * preview in a texture view. OpenCamera picks the front camera, a frame-rate range, a video size
 * at most 640 wide and a preview size with the same aspect ratio. It then sizes and transforms the
 * view, creates the recorder and asks the camera manager to open the device with the state
 * callback. StartPreview prepares the recorder and opens one capture session that feeds both the
 * preview surface and the recorder surface, and UpdatePreview makes the request repeat. A
 * one-permit semaphore keeps opening and closing apart, and StartBackgroundThread supplies the
 * handler used for session callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Java.Lang;
using Serilog;
using CameraDevice = Android.Hardware.Camera2.CameraDevice;
using Console = System.Console;
using Log = Serilog.Log;
using Math = System.Math;
using TimeUnit = Java.Util.Concurrent.TimeUnit;

namespace Nfield.Capi.Client.UI.VideoCapture
{
    public class VideoCaptureManager : IVideoCaptureManager
    {
        /// <summary>
        /// Upper bound on video width in pixels, used when choosing the video size.
        /// </summary>
        private static int MaxCaptureWithResolution = 640;
        /// <summary>
        /// Serves as the lowest acceptable lower bound when choosing an fps range, and as the
        /// recorder's capture rate and frame rate of 14 fps.
        /// </summary>
        private static int MinCaptureFPSRange = 14;
        /// <summary>
        /// Recorder bit rate in bits per second, one million.
        /// </summary>
        private static int MaxCaptureBitRate = 1000000;
        private readonly string _fileName;

        private Nfield.Capi.Client.UI.VideoView.IVideoCaptureEventListener VideoCaptureEventListener { get; set; }
        public AutoFitTextureView TextureView { get; set; }
        public CameraDevice CameraDevice { get; set; }
        public CameraCaptureSession PreviewSession { get; set; }
        public MediaRecorder Recorder { get; set; }
        /// <summary>
        /// Has one permit: OpenCamera takes it with a 2.5 second timeout and CloseCamera waits for
        /// it, so a close cannot run through an open that is still being set up.
        /// </summary>
        public Java.Util.Concurrent.Semaphore CameraOpenCloseLock { get; set; }

        /// <summary>
        /// Display rotation read once in the constructor; both the recorder hint and the preview
        /// rotation are derived from it.
        /// </summary>
        protected int CurrentRotation { get; set; }
        public Activity Activity { get; set; }

        private SparseIntArray Orientations { get; set; }
        private CaptureRequest.Builder PreviewBuilder { get; set; }
        private PreviewCaptureStateCallback PreviewCaptureStateCallback { get; set; }
        private CameraStateCallback StateListener { get; set; }
        public SurfaceTextureListener SurfaceTextureListener { get; set; }
        private Size VideoSize { get; set; }
        private Size PreviewSize { get; set; }
        private Android.Util.Range FrameRateRange { get; set; }
        private HandlerThread BackgroundThread { get; set; }
        private Handler BackgroundHandler { get; set; }

        public VideoCaptureManager(Activity activity, string fileName, AutoFitTextureView textureView, Nfield.Capi.Client.UI.VideoView.IVideoCaptureEventListener videoCaptureEventListener)
        {
            Activity = activity;
            _fileName = fileName;
            TextureView = textureView;
            VideoCaptureEventListener = videoCaptureEventListener;
            CurrentRotation = (int)Activity.WindowManager.DefaultDisplay.Rotation;
            SurfaceTextureListener = new SurfaceTextureListener(this);
            StateListener = new CameraStateCallback(this);
            PreviewCaptureStateCallback = new PreviewCaptureStateCallback(this);
            CameraOpenCloseLock = new Java.Util.Concurrent.Semaphore(1);
            // Maps each display rotation to degrees. No rotation is stored as 360 rather than 0,
            // so the preview gets 360 - 360 = 0 and the recorder gets 360 - 90 = 270.
            Orientations = new SparseIntArray();
            Orientations.Append((int)SurfaceOrientation.Rotation0, 360);
            Orientations.Append((int)SurfaceOrientation.Rotation90, 90);
            Orientations.Append((int)SurfaceOrientation.Rotation180, 180);
            Orientations.Append((int)SurfaceOrientation.Rotation270, 270);
        }

        /// <summary>
        /// Orders sizes by pixel area. Widening to long before multiplying keeps large sizes from
        /// overflowing int, and Signum turns the difference into -1, 0 or 1; anything that is not a
        /// Size compares as equal.
        /// </summary>
        private class CompareSizesByArea : Java.Lang.Object, Java.Util.IComparator
        {
            public int Compare(Java.Lang.Object lhs, Java.Lang.Object rhs)
            {
                if (lhs is Size leftSize && rhs is Size rightSize)
                {
                    
                    return Long.Signum((long)leftSize.Width * leftSize.Height - (long)rightSize.Width * rightSize.Height);
                }
                return 0;
            }
        }

        /// <summary>
        /// Takes the first size that is exactly 4:3 by integer arithmetic and at most 640 wide;
        /// 640x480 matches because 480*4/3 is 640. Failing that it takes the first size of any
        /// ratio that is at most 640 wide, and as a last resort the final entry of the list.
        /// </summary>
        private static Size ChooseVideoSize(IReadOnlyList<Size> choices)
        {
            foreach (var size in choices)
            {
                if (size.Width == size.Height * 4 / 3  && size.Width <= MaxCaptureWithResolution)
                {
                    return size;
                }
            }
            Log.Warning($"Couldn't find any suitable video size. Selecting any ratio resolution that has the maximum width: {MaxCaptureWithResolution}");

            foreach (var size in choices)
            {
                if (size.Width <= MaxCaptureWithResolution)
                {
                    return size;
                }

            }
            return choices[choices.Count - 1];
        }

        /// <summary>
        /// Returns the first range whose lower bound is at least 14, otherwise the first range in
        /// the list.
        /// </summary>
        private static Android.Util.Range ChooseFps(Android.Util.Range[] choices)
        {

            foreach (var fpsRange in choices)
            {
                var lowerFps = (int)fpsRange.Lower;
                if (lowerFps >= MinCaptureFPSRange || lowerFps >= (MinCaptureFPSRange * 1000))
                {
                    return fpsRange;
                }
            }
            Log.Warning("Couldn't find any suitable video FPS range. Selecting minimum fps");
            return choices[0];
        }

        /// <summary>
        /// Configures the recorder in the order MediaRecorder requires: source before output
        /// format, format before encoder and size, and Prepare last. Does nothing when there is no
        /// activity; Recorder must already exist, as OpenCamera creates it.
        /// </summary>
        private void SetUpMediaRecorder()
        {
            if (Activity == null)
            {
                return;
            }
            Recorder.SetVideoSource(VideoSource.Surface);
            Recorder.SetOutputFormat(OutputFormat.Mpeg4);
            Recorder.SetOutputFile(GetNewVideoFile());
            Recorder.SetVideoEncodingBitRate(MaxCaptureBitRate);
            Recorder.SetVideoSize(VideoSize.Width, VideoSize.Height);
            Recorder.SetVideoEncoder(VideoEncoder.H264);
            // With no display rotation the hint is 360 - 90 = 270 degrees.
            Recorder.SetOrientationHint(GetRotationInDegreesForRecorder());
            Recorder.SetCaptureRate(MinCaptureFPSRange);
            Recorder.SetVideoFrameRate(MinCaptureFPSRange);
            Recorder.Prepare();
        }

        public void OpenCamera()
        {
            // Uses the texture view's current size as the preview target.
            OpenCamera(TextureView.Width, TextureView.Height);
        }

        public void OpenCamera(int width, int height)
        {
            if (Activity == null || Activity.IsFinishing)
            {
                return;
            }

            var manager = (CameraManager)Activity.GetSystemService(Android.Content.Context.CameraService);
            // Tracks whether this method still owns the permit, so the finally block releases it
            // only on paths that did not hand off an open request.
            var lockHeld = false;
            try
            {
                if (!CameraOpenCloseLock.TryAcquire(2500, TimeUnit.Milliseconds))
                {
                    VideoCaptureEventListener.OnErrorRecording("Time out waiting to lock camera opening.");
                    return;
                }

                lockHeld = true;
                // A missing front camera has already been reported to the listener; the finally
                // block still releases the permit.
                var facingCameraId = GetFrontFacingCameraId(manager);
                if (facingCameraId == null)
                {
                    return;
                }
                var characteristics = manager.GetCameraCharacteristics(facingCameraId);

                var fpsRanges = characteristics.Get(CameraCharacteristics.ControlAeAvailableTargetFpsRanges)?.ToArray<Android.Util.Range>();
                FrameRateRange = ChooseFps(fpsRanges);
                var map = (StreamConfigurationMap)characteristics.Get(CameraCharacteristics.ScalerStreamConfigurationMap);
                // The video size is chosen first because the preview size must share its aspect
                // ratio.
                VideoSize = ChooseVideoSize(map.GetOutputSizes(Java.Lang.Class.FromType(typeof(MediaRecorder))));
                var orientation = (int)Activity.Resources.Configuration.Orientation;
                PreviewSize = ChooseOptimalSize(map.GetOutputSizes(Java.Lang.Class.FromType(typeof(MediaRecorder))), width, height, VideoSize, orientation);
                // In landscape the view takes the preview width and height as they are; in
                // portrait they are swapped.
                if (orientation == (int)Android.Content.Res.Orientation.Landscape)
                {
                    TextureView.SetAspectRatio(PreviewSize.Width, PreviewSize.Height);
                }
                else
                {
                    TextureView.SetAspectRatio(PreviewSize.Height, PreviewSize.Width);
                }
                ConfigureTransform(width, height);
                // A fresh recorder is created before the device opens, so StartPreview can
                // configure it once the device is available.
                Recorder = new MediaRecorder();
                manager.OpenCamera(facingCameraId, StateListener, null);
                // Once the open request has been handed to the camera manager, the permit stays
                // taken; clearing the flag keeps the finally block from releasing it here.
                lockHeld = false;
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
            finally
            {
                if (lockHeld)
                {
                    CameraOpenCloseLock.Release();
                }
            }
        }

        /// <summary>
        /// Scans the camera ids lazily and returns the first one whose lens faces front. When there
        /// is none, it reports an error to the listener and returns null.
        /// </summary>
        private string GetFrontFacingCameraId(CameraManager manager)
        {
            var cameraIds = manager.GetCameraIdList();
            var facingCameraId = cameraIds.Where(cameraId => (int)manager.GetCameraCharacteristics(cameraId).Get(CameraCharacteristics.LensFacing) == (int)LensFacing.Front);
            foreach (string s in facingCameraId)
            {
                return s;
            }
            VideoCaptureEventListener.OnErrorRecording("Could not detect front facing camera");
            return null;
        }

        /// <summary>
        /// Waits without a timeout for the permit, then closes and clears the device and releases
        /// and clears the recorder. The early return when there is no recorder still passes through
        /// the finally block, which gives the permit back.
        /// </summary>
        public void CloseCamera()
        {
            try
            {
                CameraOpenCloseLock.Acquire();
                if (null != CameraDevice)
                {
                    CameraDevice.Close();
                    CameraDevice = null;
                }
                if (null == Recorder)
                {
                    return;
                }
                Recorder.Release();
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
        /// Applies the control settings to the preview builder and makes it a repeating request on
        /// the session, with results delivered on the background handler. Does nothing until a
        /// camera device is set; PreviewBuilder comes from StartPreview, and PreviewSession must be
        /// set before this runs.
        /// </summary>
        public void UpdatePreview()
        {
            if (null == CameraDevice)
            {
                return;
            }
            try
            {
                SetUpCaptureRequestBuilder(PreviewBuilder);
                using (var thread = new HandlerThread("CameraPreview"))
                {
                    thread.Start();
                }
                PreviewSession.SetRepeatingRequest(PreviewBuilder.Build(), null, BackgroundHandler);
            }
            catch (CameraAccessException e)
            {
                e.PrintStackTrace();
            }
        }

        /// <summary>
        /// In portrait the target width and height are swapped. Keeps the options that have the
        /// video size's aspect ratio by integer arithmetic and are at least as large as the target,
        /// and returns the smallest of them by area. With a 640x480 video size, 1280x960 passes
        /// because 1280*480/640 is 960. If no option qualifies, the first choice is returned.
        /// </summary>
        private static Size ChooseOptimalSize(Size[] choices, int width, int height, Size aspectRatio, int orientation)
        {
            // Collect the supported resolutions that are at least as big as the preview Surface
            int w = width;
            int h = height;
            if (orientation == (int)Android.Content.Res.Orientation.Portrait)
            {
                w = height;
                h = width;
            }
            var bigEnough = new List<Size>();
            var ar_w = aspectRatio.Width;
            var ar_h = aspectRatio.Height;
            foreach (var option in choices)
            {
                if (option.Height == option.Width * ar_h / ar_w && option.Width >= w && option.Height >= h)
                {
                    bigEnough.Add(option);
                }
            }

            // Pick the smallest of those, assuming we found any
            if (bigEnough.Count > 0)
            {
                using (var comparer = new CompareSizesByArea())
                {
                    return (Size)Java.Util.Collections.Min(bigEnough, comparer);
                }
            }

            Log.Warning("Couldn't find any suitable preview size");
            return choices[0];
        }

        /// <summary>
        /// Centers a buffer rectangle, with the preview width and height swapped, on the view and
        /// maps the view onto it. It then scales so the preview covers the view and rotates by the
        /// preview rotation around the center. Returns early until the activity, the preview size
        /// and the view are all set, so a call before OpenCamera picks a size does nothing.
        /// </summary>
        public void ConfigureTransform(int viewWidth, int viewHeight)
        {
            if (null == Activity || null == PreviewSize || null == TextureView)
            {
                return;
            }

            using (var matrix = new Matrix())
            using (var viewRect = new RectF(0, 0, viewWidth, viewHeight))
            using (var bufferRect = new RectF(0, 0, PreviewSize.Height, PreviewSize.Width))
            {
                float centerX = viewRect.CenterX();
                float centerY = viewRect.CenterY();
                bufferRect.Offset(centerX - bufferRect.CenterX(), centerY - bufferRect.CenterY());
                matrix.SetRectToRect(viewRect, bufferRect, Matrix.ScaleToFit.Fill);
                // The larger of the two ratios is used so the preview fills the view on both axes,
                // cropping rather than leaving empty bands.
                float scale = Math.Max((float)viewHeight / PreviewSize.Height, (float)viewWidth / PreviewSize.Width);
                matrix.PostScale(scale, scale, centerX, centerY);
                matrix.PostRotate(GetRotationInDegreesForPreview(), centerX, centerY);
                TextureView.SetTransform(matrix);
            }
        }

        /// <summary>
        /// Rotation0 gives 270 degrees, Rotation90 gives 0, Rotation180 gives 90 and Rotation270
        /// gives 180.
        /// </summary>
        private int GetRotationInDegreesForRecorder() => Orientations.Get(CurrentRotation) - 90;

        /// <summary>
        /// Rotation0 gives 0 degrees, Rotation90 gives 270, Rotation180 gives 180 and Rotation270
        /// gives 90.
        /// </summary>
        private int GetRotationInDegreesForPreview() => 360 - Orientations.Get(CurrentRotation);

        /// <summary>
        /// Needs an open device, an available texture and a chosen preview size, otherwise does
        /// nothing. The recorder is prepared before its Surface is read, since MediaRecorder
        /// supplies that surface only after Prepare. A record-template request then targets both
        /// the preview and recorder surfaces, and one session is created for both, so frames reach
        /// the screen and the file together. The listener is told recording is prepared as soon as
        /// session creation has been requested.
        /// </summary>
        public void StartPreview()
        {
            if (null == CameraDevice || !TextureView.IsAvailable || null == PreviewSize)
            {
                return;
            }
            try
            {
                SetUpMediaRecorder();
                var texture = TextureView.SurfaceTexture;
                texture.SetDefaultBufferSize(PreviewSize.Width, PreviewSize.Height);
                PreviewBuilder = CameraDevice.CreateCaptureRequest(Android.Hardware.Camera2.CameraTemplate.Record);
                var surfaces = new List<Surface>();
                var previewSurface = new Surface(texture);
                surfaces.Add(previewSurface);
                PreviewBuilder.AddTarget(previewSurface);
                var recorderSurface = Recorder.Surface;
                surfaces.Add(recorderSurface);
                PreviewBuilder.AddTarget(recorderSurface);
                CameraDevice.CreateCaptureSession(surfaces, PreviewCaptureStateCallback, BackgroundHandler);
                VideoCaptureEventListener?.OnPreparedRecording();
            }
            catch (CameraAccessException e)
            {
                e.PrintStackTrace();
            }
            catch (Java.IO.IOException e)
            {
                e.PrintStackTrace();
            }
        }

        /// <summary>
        /// Sets automatic control, auto-exposure on, autofocus off and the frame-rate range chosen
        /// in OpenCamera; each boxed Integer is disposed once it has been set.
        /// </summary>
        private void SetUpCaptureRequestBuilder(CaptureRequest.Builder builder)
        {
            using (var value = new Integer((int)ControlMode.Auto))
            {
                builder.Set(CaptureRequest.ControlMode, value);
            }
            using (var value = new Integer((int)ControlAEMode.On))
            {
                builder.Set(CaptureRequest.ControlAeMode, value);
            }
            using (var value = new Integer((int)ControlAFMode.Off))
            {
                builder.Set(CaptureRequest.ControlAfMode, value);
            }
            builder.Set(CaptureRequest.ControlAeTargetFpsRange, FrameRateRange);
        }

        /// <summary>
        /// Starts the thread whose looper backs the handler used for session and repeating-request
        /// callbacks.
        /// </summary>
        public void StartBackgroundThread()
        {
            BackgroundThread = new HandlerThread("CameraBackground");
            BackgroundThread.Start();
            BackgroundHandler = new Handler(BackgroundThread.Looper);
        }

        /// <summary>
        /// QuitSafely lets messages already queued finish before the looper stops, and Join waits
        /// for the thread to end; the fields are cleared only when the wait is not interrupted.
        /// </summary>
        public void StopBackgroundThread()
        {
            BackgroundThread.QuitSafely();
            try
            {
                BackgroundThread.Join();
                BackgroundThread = null;
                BackgroundHandler = null;
            }
            catch (InterruptedException e)
            {
                e.PrintStackTrace();
            }
        }

        /// <summary>
        /// Returns the absolute path of the file name given to the constructor, which becomes the
        /// recorder's output file.
        /// </summary>
        private string GetNewVideoFile()
        {
            using (var videoFile = new Java.IO.File(_fileName))
            {
                return videoFile.AbsolutePath;
            }
        }
    }
}
