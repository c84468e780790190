/*
 * Shows the front camera in a TextureView sized and aligned from CameraFrameParameters and, when a
 * file name is given, records it to an MPEG-4 file through a MediaRecorder. The constructor lays
 * out the view, and when its surface is available SurfaceTextureListener calls OpenCamera.
 * OpenCamera takes the one-permit CameraOpenCloseLock, picks the video, preview and frame-rate
 * settings, and asks to open the device. CameraStateCallback then stores the device, runs
 * StartPreview and releases the lock, and PreviewCaptureStateCallback stores the new session and
 * calls UpdatePreview. Session and request callbacks run on the handler made by
 * StartBackgroundThread, and CloseCamera waits on the same lock before tearing down.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Android.App;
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
using Nfield.Capi.Client.Media;
using Nfield.Capi.Client.UI.VideoView;
using Serilog;
using CameraError = Android.Hardware.Camera2.CameraError;
using CameraTemplate = Android.Hardware.Camera2.CameraTemplate;
using Log = Serilog.Log;
using RelativeLayout = Android.Widget.RelativeLayout;
using Semaphore = Java.Util.Concurrent.Semaphore;
using Size = Android.Util.Size;
using Surface = Android.Views.Surface;
using RectF = Android.Graphics.RectF;

namespace Nfield.Capi.Client.UI.VideoCapture;

public class CameraSurfaceManager : ICameraSurfaceManager, IDisposable
{
    private readonly string _fileName;
    /// <summary>
    /// Null until OpenCamera picks it; ConfigureTransform and StartPreview do nothing while it is
    /// null.
    /// </summary>
    private Size _previewSize;
    /// <summary>
    /// Maps a SurfaceOrientation value to degrees, with Rotation0 stored as 360 rather than 0; both
    /// rotation helpers look it up by CurrentRotation.
    /// </summary>
    private SparseIntArray _orientations;
    private CaptureRequest.Builder _previewBuilder;
    private PreviewCaptureStateCallback _previewCaptureStateCallback;
    private CameraStateCallback _stateListener;
    private Size _videoSize;
    private Android.Util.Range _frameRateRange;
    private HandlerThread _backgroundThread;
    private Handler _backgroundHandler;
    private readonly RelativeLayout _overlayView;
    private readonly CameraFrameParameters _frameParameters;
    private CameraManager _cameraManager;
    private CameraCharacteristics _characteristics;
    private Size[] _availableSurfaceSizes;
    private string _cameraId;
    /// <summary>
    /// Size the view was laid out with in InitTextureView; OpenCamera and ConfigureTransform use it
    /// as the target instead of the view's measured size.
    /// </summary>
    private Size _textureSize;
    
    private IVideoCaptureEventListener VideoCaptureEventListener { get; set; }

    public AutoFitTextureView TextureView { get; set; }

    public CameraDevice CameraDevice { get; set; }

    public CameraCaptureSession PreviewSession { get; set; }

    public MediaRecorder Recorder { get; set; }

    /// <summary>
    /// One permit: OpenCamera takes it, and the camera state callbacks or OpenCamera's error paths
    /// give it back; CloseCamera takes and returns it, so closing waits for a pending open.
    /// </summary>
    public Semaphore CameraOpenCloseLock { get; set; }

    protected int CurrentRotation { get; set; }

    /// <summary>
    /// Recording happens only when a non-empty file name was given; otherwise only a preview runs.
    /// </summary>
    private bool RecordVideo => !string.IsNullOrEmpty(_fileName);

    private const double ScreenPercentageWithoutTopBar = 0.95;
    /// <summary>
    /// ChooseRecordVideoSize applies this limit to the height as well as the width.
    /// </summary>
    private const int MaxCaptureWidthResolution = 640;
    /// <summary>
    /// Serves both as the lowest accepted lower bound of an auto-exposure FPS range and as the
    /// recorder frame rate.
    /// </summary>
    private const int MinCaptureFPSRange = 14;
    private const int MaxCaptureBitRate = 1000000;
    public Activity Activity { get; set; }

    public SurfaceTextureListener SurfaceTextureListener { get; set; }
    
    public CameraSurfaceManager(
        Activity activity,
        string fileName,
        AutoFitTextureView textureView,
        RelativeLayout overlayView,
        CameraFrameParameters frameParameters,
        IVideoCaptureEventListener videoCaptureEventListener)
    {
        Activity = activity;
        _fileName = fileName;
        TextureView = textureView;
        VideoCaptureEventListener = videoCaptureEventListener;
        _overlayView = overlayView;
        _frameParameters = frameParameters;

        // The rotation is read once here; the rotation helpers never read the display again.
        CurrentRotation = (int)Activity?.WindowManager.DefaultDisplay.Rotation;
        
        SurfaceTextureListener = new SurfaceTextureListener(this);
        _stateListener = new CameraStateCallback(this);
        _previewCaptureStateCallback = new PreviewCaptureStateCallback(this);
        CameraOpenCloseLock = new Semaphore(1);
        _orientations = new SparseIntArray();
        _orientations.Append((int)SurfaceOrientation.Rotation0, 360);
        _orientations.Append((int)SurfaceOrientation.Rotation90, 90);
        _orientations.Append((int)SurfaceOrientation.Rotation180, 180);
        _orientations.Append((int)SurfaceOrientation.Rotation270, 270);

        // Runs last because it needs Activity and _frameParameters set above, and it sets
        // _textureSize, which OpenCamera needs later.
        InitTextureView();
    }

    private static Size ChooseRecordVideoSize(IReadOnlyList<Size> choices)
    {
        foreach (var size in choices)
        {
            // The first pass takes the first size in list order that is exactly 4:3 by integer
            // math and at most 640 on both sides, e.g. 640x480, since 480*4/3 = 640. The second
            // pass drops the ratio test, and the last entry is the final fallback.
            if (size.Width != size.Height * 4 / 3 || size.Width > MaxCaptureWidthResolution || size.Height > MaxCaptureWidthResolution) continue;
            return size;
        }
        
        Log.Warning("Couldn't find any suitable video size. Selecting any ratio resolution that has the maximum width: " + MaxCaptureWidthResolution);

        foreach (var size in choices)
        {
            if (size.Width > MaxCaptureWidthResolution) continue;
            return size;
        }
        
        return choices[choices.Count - 1];
    }
    
    private static Android.Util.Range ChooseFps(Android.Util.Range[] choices)
    {
        foreach (var range in choices)
        {
            int fpsRange = (int)range.Lower;

            // Only the lower bound is tested: the first range starting at 14 or more is taken,
            // e.g. [15,30] after skipping [7,30]; if none qualifies, the first range is used.
            if (fpsRange < MinCaptureFPSRange && fpsRange < 14000) continue;
            return range;
        }
        
        Log.Warning("Couldn't find any suitable video FPS range. Selecting minimum fps");

        return choices[0];
    }

    private void SetUpMediaRecorder()
    {
        if(Activity == null) return;
        
        Recorder = new MediaRecorder();
        
        // MediaRecorder needs this order: source before output format, format before file, size
        // and encoder, and Prepare last. The size is the one OpenCamera chose, so this must run
        // after OpenCamera.
        Recorder.SetVideoSource(VideoSource.Surface);
        Recorder.SetOutputFormat(OutputFormat.Mpeg4);
        Recorder.SetOutputFile(GetNewVideoFile());
        Recorder.SetVideoEncodingBitRate(MaxCaptureBitRate);
        Recorder.SetVideoSize(_videoSize.Width, _videoSize.Height);
        Recorder.SetVideoEncoder(VideoEncoder.H264);
        // The hint is the table value minus 90, e.g. Rotation0 gives 360 - 90 = 270 and Rotation90
        // gives 0.
        Recorder.SetOrientationHint(GetRotationInDegreesForRecorder());
        Recorder.SetCaptureRate(14);
        Recorder.SetVideoFrameRate(MinCaptureFPSRange);
        Recorder.Prepare();
    }

    public void OpenCamera()
    {
        if (Activity == null || Activity.IsFinishing)
            return;

        _cameraManager = (CameraManager)Activity.GetSystemService(Android.Content.Context.CameraService);

        try
        {
            // Waits at most 2.5 seconds for the permit; once taken it stays held until
            // CameraStateCallback or one of the catch blocks below releases it.
            if (!CameraOpenCloseLock.TryAcquire(2500, TimeUnit.Milliseconds))
            {
                VideoCaptureEventListener.OnErrorRecording("Time out waiting to lock camera opening.");
                return;
            }
                
            _cameraId = GetFrontFacingCameraId(_cameraManager);
            // GetFrontFacingCameraId has already reported the error, so the permit is simply given
            // back.
            if (_cameraId == null)
            {
                CameraOpenCloseLock.Release();
                return;
            }
            _characteristics = _cameraManager.GetCameraCharacteristics(_cameraId);

            var map = (StreamConfigurationMap)_characteristics.Get(CameraCharacteristics.ScalerStreamConfigurationMap);

            // Only sizes the camera can send to a MediaRecorder are offered; both the video size
            // and the preview size are picked from this list.
            _availableSurfaceSizes = map.GetOutputSizes(Java.Lang.Class.FromType(typeof(MediaRecorder)));
            _videoSize = ChooseRecordVideoSize(_availableSurfaceSizes);

            var pageOrientation = (int)(_frameParameters.PageOrientation);
            
            // The preview must have the video size's aspect ratio and cover _textureSize.
            _previewSize = ChooseOptimalSize(_availableSurfaceSizes, _textureSize.Width, _textureSize.Height, _videoSize, pageOrientation);
            if (pageOrientation == (int)Android.Content.Res.Orientation.Landscape)
            {
                TextureView.SetAspectRatio(_previewSize.Width, _previewSize.Height);
            }
            else
            {
                // Outside landscape the view's ratio is height:width of the preview.
                TextureView.SetAspectRatio(_previewSize.Height, _previewSize.Width);
            }
            
            // Needs the _previewSize chosen just above.
            ConfigureTransform();

            if (RecordVideo)
            {
                var availableTargetFpsRanges = _characteristics.Get(CameraCharacteristics.ControlAeAvailableTargetFpsRanges)?.ToArray<Android.Util.Range>();
                _frameRateRange = ChooseFps(availableTargetFpsRanges);
            }

            // A null handler delivers the state callbacks on the calling thread's looper; the
            // permit stays held until one of them runs.
            _cameraManager.OpenCamera(_cameraId, _stateListener, null);
        }
        catch (CameraAccessException)
        {
            // These paths give the permit back because the open request never reached the device
            // callbacks.
            CameraOpenCloseLock.Release();
            VideoCaptureEventListener.OnErrorRecording("Cannot access the camera.");
        }
        catch (NullPointerException)
        {
            CameraOpenCloseLock.Release();
            VideoCaptureEventListener.OnErrorRecording("Null Pointer Exception");
        }
        catch (InterruptedException)
        {
            // No release here: the wait itself was interrupted, so no permit was taken.
            VideoCaptureEventListener.OnErrorRecording("Interrupted while trying to lock camera opening.");
        }
    }

    private string GetFrontFacingCameraId(CameraManager manager)
    {
        var cameraIds = manager.GetCameraIdList();
            
        foreach (var id in cameraIds)
        {
            var characteristics = manager.GetCameraCharacteristics(id);
            var facing = (int)characteristics.Get(CameraCharacteristics.LensFacing);
            // Returns the first id in list order whose lens faces front; every other camera is
            // skipped.
            if (facing == (int) LensFacing.Front)
                return id;
        }

        VideoCaptureEventListener.OnErrorRecording("Could not detect front facing camera");
        return null;
    }

    public void CloseCamera()
    {
        try
        {
            // Waits with no timeout, so it blocks until an open in progress has released the
            // permit.
            CameraOpenCloseLock.Acquire();

            if (null != CameraDevice)
            {
                CameraDevice.Close();
                CameraDevice = null;
            }

            Recorder?.Release();
            // Cleared so the next StartPreview creates a fresh recorder.
            Recorder = null;
        }
        catch (InterruptedException)
        {
            VideoCaptureEventListener.OnErrorRecording("Interrupted while trying to lock camera closing.");
        }
        finally
        {
            // Returned in finally so a later OpenCamera can take it.
            CameraOpenCloseLock.Release();
        }
    }

    public void UpdatePreview()
    {
        if (null == CameraDevice)
            return;

        try
        {
            // Called from PreviewCaptureStateCallback.OnConfigured, so PreviewSession and
            // _previewBuilder are both set by then.
            SetUpCaptureRequestBuilder(_previewBuilder);
            using (var thread = new HandlerThread("CameraPreview"))
            {
                thread.Start();
                thread.QuitSafely();
            }
            // The repeating request streams frames to every target of the builder, preview and
            // recorder surface alike, on the background handler.
            PreviewSession.SetRepeatingRequest(_previewBuilder.Build(), null, _backgroundHandler);
        }
        catch (CameraAccessException e)
        {
            e.PrintStackTrace();
        }
    }

    public void ConfigureTransform()
    {
        if (Activity == null || _previewSize == null || TextureView == null)
            return;

        using var matrix = new Matrix();
        using var viewRect = new RectF(0, 0, _textureSize.Width, _textureSize.Height);
        // The buffer rectangle swaps the preview's sides and is centred on the view; mapping the
        // view onto it, then scaling by the larger ratio, makes the preview fill the view and crop
        // the rest.
        using var bufferRect = new RectF(0, 0, _previewSize.Height, _previewSize.Width);
        var centerX = viewRect.CenterX();
        var centerY = viewRect.CenterY();
        bufferRect.Offset(centerX - bufferRect.CenterX(), centerY - bufferRect.CenterY());
        matrix.SetRectToRect(viewRect, bufferRect, Matrix.ScaleToFit.Fill);
        var height = _textureSize.Height;
        // E.g. a 1080x1440 view and a 640x480 preview give max(1440/480, 1080/640) = max(3, 1.69)
        // = 3.
        var scale = System.Math.Max((float)height / _previewSize.Height,
                    (float)_textureSize.Width / _previewSize.Width);
        matrix.PostScale(scale, scale, centerX, centerY);
        // Preview rotation is 360 minus the table value: Rotation0 gives 0, Rotation90 gives 270.
        matrix.PostRotate(GetRotationInDegreesForPreview(), centerX, centerY);
        TextureView.SetTransform(matrix);

        if (_overlayView != null)
        {
            // The overlay receives the texture view's own layout params object, resized to the
            // view's current width and height, so both views share one instance.
            var parms = TextureView.LayoutParameters;
            parms.Width = TextureView.Width;
            parms.Height = TextureView.Height;
            _overlayView.LayoutParameters = parms;
            _overlayView.RequestLayout();
        }
    }

    private int GetRotationInDegreesForRecorder()
    {
        return _orientations.Get(CurrentRotation) - 90;
    }

    private int GetRotationInDegreesForPreview()
    {
        return 360 - _orientations.Get(CurrentRotation);
    }

    private static Size ChooseOptimalSize(Size[] choices, int width, int height, Size aspectRatio, int orientation)
    {
        var w = width;
        var h = height;

        // In portrait the target sides swap, e.g. a 1080x1440 view needs at least 1440 wide and
        // 1080 high.
        if (orientation == (int)Android.Content.Res.Orientation.Portrait)
        {
            h = width;
            w = height;
        }

        var bigEnough = new List<Size>();
        var w2 = aspectRatio.Width;
        var h2 = aspectRatio.Height;
        foreach (var option in choices)
        {
            // Keeps sizes with the ratio of aspectRatio by integer math that also cover the
            // target; with a 640x480 ratio and target 1440x1080, 1280x960 is too small and
            // 1920x1440 fits.
            var overSized = option.Height == option.Width * h2 / w2 && option.Width >= w && option.Height >= h;
            if(overSized) bigEnough.Add(option);
        }

        if (bigEnough.Count > 0)
        {
            using var compareSizesByAreaObj = new CompareSizesByArea();
            // Picks the smallest area among the fitting sizes.
            return (Size)Collections.Min(bigEnough, compareSizesByAreaObj);
        }

        Log.Warning("Couldn't find any suitable preview size");

        // With none big enough, the first listed size is used, whatever its ratio.
        return choices[0];
    }

    public void StartPreview()
    {
        // Needs the opened device, an available surface texture and a chosen preview size; if any
        // is missing it returns silently.
        if (null == CameraDevice || !TextureView.IsAvailable || null == _previewSize)
            return;
        
        try
        {
            var texture = TextureView.SurfaceTexture;
            // Makes the texture's buffer match the preview size the camera will send.
            texture.SetDefaultBufferSize(_previewSize.Width, _previewSize.Height);

            var surfaces = new List<Surface>();
            var previewSurface = new Surface(texture);
            surfaces.Add(previewSurface);

            if (RecordVideo)
            {
                // The recorder is prepared first because its Surface is both a request target and
                // a session output.
                SetUpMediaRecorder();
                _previewBuilder = CameraDevice.CreateCaptureRequest(CameraTemplate.Record);
                var recorderSurface = Recorder.Surface;
                surfaces.Add(recorderSurface);
                _previewBuilder.AddTarget(previewSurface);
                _previewBuilder.AddTarget(recorderSurface);
                VideoCaptureEventListener?.OnPreparedRecording();
            }
            else
            {
                _previewBuilder = CameraDevice.CreateCaptureRequest(CameraTemplate.Preview);
                _previewBuilder.AddTarget(previewSurface);
            }

            // Every request target must be a session output; the result arrives at
            // PreviewCaptureStateCallback on the background handler.
            CameraDevice.CreateCaptureSession(surfaces, _previewCaptureStateCallback, _backgroundHandler);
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
    
    private void SetUpCaptureRequestBuilder(CaptureRequest.Builder builder)
    {
        using var controlModeAuto = new Integer((int)ControlMode.Auto);
        // Sets control mode to auto, auto-exposure mode to On and autofocus to Off; the FPS range
        // OpenCamera chose is added only when recording.
        builder.Set(CaptureRequest.ControlMode, controlModeAuto);
        
        using var controlAeModeOnAutoFlash = new Integer((int) ControlAEMode.On);
        builder.Set(CaptureRequest.ControlAeMode, controlAeModeOnAutoFlash);
        
        using var controlAfModeContinuousVideo = new Integer((int) ControlAFMode.Off);
        builder.Set(CaptureRequest.ControlAfMode, controlAfModeContinuousVideo);
        
        if (RecordVideo) builder.Set(CaptureRequest.ControlAeTargetFpsRange, _frameRateRange);
    }

    public void StartBackgroundThread()
    {
        _backgroundThread = new HandlerThread("CameraBackground");
        _backgroundThread.Start();
        // Session and repeating-request callbacks use this handler; _backgroundHandler is null
        // until this runs.
        _backgroundHandler = new Handler(_backgroundThread.Looper);
    }

    public void StopBackgroundThread()
    {
        // QuitSafely lets queued messages finish first; Join then waits for the thread, and the
        // fields are cleared only when that wait was not interrupted.
        _backgroundThread.QuitSafely();
        try
        {
            _backgroundThread.Join();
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
        using var file = new Java.IO.File(_fileName);

        return file.AbsolutePath;
    }

    private void InitTextureView()
    {
        using var availableSize = GetBigger43AvailableSize();
        
        // Size and Margin are fractions of the 4:3 area: with 1080x1440, Size 0.5 gives a 540x720
        // view and Margin 0.1 gives 108 horizontal, or 54 on each side.
        int width = Convert.ToInt32(availableSize.Width * _frameParameters.Size);
        int height = Convert.ToInt32(availableSize.Height * _frameParameters.Size);
        int horizontalMargin = Convert.ToInt32(availableSize.Width * _frameParameters.Margin);
        int verticalMargin = Convert.ToInt32(availableSize.Height * _frameParameters.Margin);
        var layoutParams = new RelativeLayout.LayoutParams(width, height);
        layoutParams.SetMargins(horizontalMargin / 2, verticalMargin / 2, horizontalMargin / 2, verticalMargin / 2);

        switch (_frameParameters.AlignmentVertical)
        {
            case Alignment.Start:
                layoutParams.AddRule(LayoutRules.AlignParentTop);
                break;
            case Alignment.Center:
                layoutParams.AddRule(LayoutRules.CenterVertical);
                break;
            case Alignment.End:
                layoutParams.AddRule(LayoutRules.AlignParentBottom);
                break;
        }
            
        switch (_frameParameters.AlignmentHorizontal)
        {
            case Alignment.Start:
                layoutParams.AddRule(LayoutRules.AlignParentLeft);
                break;
            case Alignment.Center:
                layoutParams.AddRule(LayoutRules.CenterHorizontal);
                break;
            case Alignment.End:
                layoutParams.AddRule(LayoutRules.AlignParentRight);
                break;
        }
            
        TextureView.LayoutParameters = layoutParams;

        _textureSize = new Size(width, height);
    }

    private Size GetBigger43AvailableSize()
    {
        var displayMetrics = Activity.Resources.DisplayMetrics;
        System.Drawing.Size availableSize = new System.Drawing.Size(displayMetrics.WidthPixels, displayMetrics.HeightPixels); 
        
        // Display pixels are swapped when their orientation disagrees with the page orientation,
        // so width and height follow the page.
        if ((_frameParameters.PageOrientation == Android.Content.Res.Orientation.Portrait && 
             availableSize.Height < availableSize.Width) || 
            (_frameParameters.PageOrientation == Android.Content.Res.Orientation.Landscape && 
             availableSize.Width < availableSize.Height))
        {
            availableSize = new System.Drawing.Size(availableSize.Height, availableSize.Width);
        }

        if (_frameParameters.PageOrientation == Android.Content.Res.Orientation.Landscape)
        {
            // Landscape uses 95% of the height, and width is height/3*4: 1080 gives 1026, then
            // 1026/3*4 = 1368, so 1368x1026.
            var size = (int) (availableSize.Height * ScreenPercentageWithoutTopBar);
            return new Size(size / 3 * 4, size);
        }
        else
        {
            // Portrait uses the full width and width/3*4, e.g. 1080 gives 1080x1440.
            return new Size(availableSize.Width, availableSize.Width / 3 * 4);
        }
    }

    #region IDisposable Support

    private bool disposedValue = false;

    protected virtual void Dispose(bool disposing)
    {
        // disposedValue makes a second call do nothing; the overlay view passed to the constructor
        // is disposed here too.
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
    
    public void Dispose()
    {
        // Do not change this code.
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion

    private class CompareSizesByArea : Java.Lang.Object, IComparator
    {
        public int Compare(Java.Lang.Object lhs, Java.Lang.Object rhs)
        {
            // ReSharper disable once PossibleNullReferenceException
            var left = lhs as Size;
            var right = rhs as Size;
            if (left != null && right != null)
            {
                // Areas are computed as long so large sizes cannot overflow int, and Signum
                // reduces the difference to -1, 0 or 1; a pair that is not two Sizes counts as
                // equal.
                return Long.Signum((long)left.Width * left.Height - (long)right.Width * right.Height);
            }

            return 0;
        }
    }
}
