/*
 * Plays a comma-separated playlist of videos and, depending on the MediaMode extra, also records
 * from the camera or shows a camera alignment frame, then returns a result to the caller. OnCreate
 * reads the mode and runs one setup method that fills fields from intent extras. OnResume creates
 * new play and/or camera fragments each time, with this activity as the listener for both.
 * Readiness arrives through OnPrepared and OnPreparedRecording, and Start runs once IsReady holds
 * for the mode. OnCompletion moves through the playlist and stops recording after the captured
 * clip. On the last clip it encrypts the recording, sets the result and finishes.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using TordeRia.DependencyInjection;
using System.Runtime.Versioning;
using Button = Android.Widget.Button;
using Dialog = Android.App.Dialog;
using Color = Android.Graphics.Color;
using BCL = System;
using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.UI.VideoView;
using Nfield.Capi.Client.Media;
using Nfield.Capi.Client.Core.Localization;
using Nfield.Capi.Client.Core.CommandParameters;
using _Microsoft.Android.Resource.Designer;

namespace Nfield.Capi.Client;

[Activity(Theme = "@android:style/Theme.Translucent.NoTitleBar", LaunchMode = LaunchMode.SingleTop)]
[SupportedOSPlatform("android21.0")]
public class MediaPlayerActivity : LifecycleLoggingMediaPlayerActivity, ICustomVideoViewEventListener, MediaPlayer.IOnCompletionListener, MediaPlayer.IOnPreparedListener, IVideoCaptureEventListener
{

    private MediaCaptureVideoFragment _captureVideoFragment;
    private MediaPlayFragment _playFragment;
    private ILocalizer _localizer;

    private FrameLayout _containerVideo;
    private FrameLayout _containerNext;
    private FrameLayout _containerCapture;

    private Button _buttonNext;
    private CameraFrameParameters _cameraFrameParameters;

    private MediaMode _mediaMode;
    private string _pathFileName;
    private string _tempPathFileForRecording;

    private IDependencyResolver _resolver;
    private IFileEncryptionManager _fileEncryptionManager;
    private string[] _mediaSources;
    /// <summary>
    /// Index into _mediaSources of the clip now playing; OnCompletion increments it.
    /// </summary>
    private int _mediaIndex;
    /// <summary>
    /// Playlist index of the clip during which the camera records, taken from the focus extra with
    /// 0 as default.
    /// </summary>
    private int _mediaCaptureIndex;
    /// <summary>
    /// True from the moment Start begins recording until OnCompletion stops it at the end of the
    /// captured clip.
    /// </summary>
    private bool _recording;

    private bool PlaybackPrepared { get; set; }
    private bool RecorderPrepared { get; set; }
    private static string CaptureFileExtension { get => "mp4"; }

    /// <summary>
    /// State sets for the next button's ColorStateLists; NextButtonConfiguration gives every entry
    /// the same color, so the button looks alike enabled, disabled or pressed.
    /// </summary>
    private static readonly int[][] states = new int[][]
    {
            new int[] { Android.Resource.Attribute.StateEnabled },
            new int[] { -Android.Resource.Attribute.StateEnabled },
            new int[] { Android.Resource.Attribute.StatePressed }
    };

    protected override void OnCreate(Bundle savedInstanceState)
    {
        // The base activity receives null instead of the saved state; the fragments are not
        // restored but created again in each OnResume.
        base.OnCreate(null);
        SetContentView(Resource.Layout.MediaPlayer);
        _resolver = DependencyResolverProvider.Current;

        _containerVideo = FindViewById<FrameLayout>(Resource.Id.container_video);
        _containerNext = FindViewById<FrameLayout>(Resource.Id.container_next);
        _containerCapture = FindViewById<FrameLayout>(Resource.Id.container_capture);
        _buttonNext = FindViewById<Button>(Resource.Id.button_next);

        // A missing extra means Playback; a value matching none of the three cases runs no setup
        // at all.
        _mediaMode = (MediaMode)Intent.GetIntExtra("MediaMode", (int)MediaMode.Playback);

        switch (_mediaMode)
        {
            case MediaMode.Playback:
                SetupPlayback();
                break;
            case MediaMode.PlaybackRecord:
                SetupPlaybackRecord();
                break;
            case MediaMode.Alignment:
                SetupAlignment();
                break;
        }
    }

    private void SetupAlignment()
    {
        var baseColor = Intent?.GetStringExtra("camera_background");
        var overlayImageUri = Intent?.GetStringExtra("camera_frame_overlay");
        
        Color bgColor = Color.White;
        Android.Net.Uri? overlayImageUrl = null;
        
        // ParseColor throws IllegalArgumentException on a string it cannot read; that exception is
        // swallowed here, so the frame keeps the white default and no overlay is set.
        try
        {
            if (!string.IsNullOrEmpty(baseColor))
            {
                Color argb = Color.ParseColor(baseColor);
                bgColor = argb;
            }
            if (!string.IsNullOrEmpty(overlayImageUri))
            {
                overlayImageUrl = Android.Net.Uri.Parse(overlayImageUri);
            }
        }
        catch (Java.Lang.UnsupportedOperationException) { }
        catch (Java.Lang.NullPointerException) { }
        catch (Java.Lang.IllegalArgumentException) { }

        // Missing extras give a landscape page, a centered frame, margin 0.0 and size 0.5.
        _cameraFrameParameters = new CameraFrameParameters()
        {
            PageOrientation = (Android.Content.Res.Orientation)Intent.GetIntExtra("page_orientation", (int)Android.Content.Res.Orientation.Landscape),
            AlignmentHorizontal = (Alignment)Intent.GetIntExtra("camera_horizontal_position", (int)Alignment.Center),
            AlignmentVertical = (Alignment)Intent.GetIntExtra("camera_vertical_position", (int)Alignment.Center),
            Margin = Intent.GetDoubleExtra("camera_frame_margin", 0.0),
            Size = Intent.GetDoubleExtra("camera_frame_size", 0.5),
            BackgroundColor = bgColor,
            OverlayImagePath = overlayImageUrl
        };

        NextButtonConfiguration();
    }

    private void NextButtonConfiguration()
    {
        var bgColor = Intent.GetStringExtra("next_button_background_color");
        var fgColor = Intent.GetStringExtra("next_button_foreground_color");
        var buttonText = Intent.GetStringExtra("next_button_text");
        // -1 marks a missing extra; the layout's own width is kept unless a value of 0 or more is
        // passed.
        var width = Intent.GetIntExtra("next_button_width", -1);

        if (buttonText != null)
        {
            _buttonNext.Text = buttonText;
        }
        if (bgColor != null)
        {
            // Unlike in SetupAlignment, the color strings here are parsed without a catch.
            var argb = Color.ParseColor(bgColor);
            _buttonNext.BackgroundTintList = new ColorStateList(states, new int[] { argb.ToArgb(), argb.ToArgb(), argb.ToArgb() });
        }
        if (fgColor != null)
        {
            var argb = Color.ParseColor(fgColor);
            using (ColorStateList colorStateList = new ColorStateList(states, new int[] { argb.ToArgb(), argb.ToArgb(), argb.ToArgb() }))
            {
                _buttonNext.SetTextColor(colorStateList);
            }
        }

        if (width > -1)
        {
            _buttonNext.LayoutParameters.Width = width;
        }

        var button = FindViewById<Button>(Resource.Id.button_next);
        button.Click += AlignmentButtonClick;

        var nextButtonLayoutParams = new RelativeLayout.LayoutParams(_containerNext.LayoutParameters);

        // Vertical Start puts the button at the top; Center and End both put it at the bottom.
        switch (_cameraFrameParameters.AlignmentVertical)
        {
            case Alignment.End:
                nextButtonLayoutParams.AddRule(LayoutRules.AlignParentBottom);
                break;
            case Alignment.Center:
                nextButtonLayoutParams.AddRule(LayoutRules.AlignParentBottom);
                break;
            case Alignment.Start:
                nextButtonLayoutParams.AddRule(LayoutRules.AlignParentTop);
                break;
        }

        switch (_cameraFrameParameters.AlignmentHorizontal)
        {
            case Alignment.End:
                nextButtonLayoutParams.AddRule(LayoutRules.AlignParentLeft);
                break;
            case Alignment.Center:
                nextButtonLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                break;
            case Alignment.Start:
                nextButtonLayoutParams.AddRule(LayoutRules.AlignParentRight);
                break;
        }

        _containerNext.LayoutParameters = nextButtonLayoutParams;
        _containerCapture.SetBackgroundColor(_cameraFrameParameters.BackgroundColor);
    }

    private void SetupPlayback()
    {
        _mediaIndex = 0;
        // For example "a.mp4,b.mp4" gives two entries; without the extra _mediaSources stays null.
        _mediaSources = Intent.GetStringExtra("android.intent.extra.playlist")?.Split(',');
    }

    private void SetupPlaybackRecord()
    {
        _mediaIndex = 0;
        _recording = false;
        _cameraFrameParameters = new CameraFrameParameters();
        _mediaSources = Intent.GetStringExtra("android.intent.extra.playlist")?.Split(',');
        var output = Intent.GetStringExtra("output");
        // With the playlist "a,b,c" and focus 1, the camera records while b plays.
        _mediaCaptureIndex = Intent.GetIntExtra("android.intent.extra.focus", 0);
        _fileEncryptionManager = _resolver.Resolve<IFileEncryptionManager>();
        // With output "/data/x" the final encrypted file is "/data/x.mp4"; recording goes to the
        // temp path the encryption manager returns for the same base name and extension.
        _pathFileName = $"{output}.{CaptureFileExtension}";
        _tempPathFileForRecording = _fileEncryptionManager.GetTempFilePath(output, CaptureFileExtension);
        // The encryption manager clears files at the final path before a new recording starts.
        _fileEncryptionManager.ClearFiles(_pathFileName);
    }

    protected override void OnResume()
    {
        // Both flags go false because the fragments below are new and must report ready again
        // before Start can run.
        ResetPreparedStatus();
        switch (_mediaMode)
        {
            case MediaMode.Playback:
                CreateVideoFragment();
                break;
            case MediaMode.PlaybackRecord:
                CreateVideoFragment();
                CreateCameraFragment();
                break;
            case MediaMode.Alignment:
                CreateCameraFragment();
                break;
        }
        base.OnResume();
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
    }
    private void CreateCameraFragment()
    {
        _captureVideoFragment = new MediaCaptureVideoFragment(_tempPathFileForRecording, _cameraFrameParameters);
        _captureVideoFragment.VideoCaptureEventListener = this;
        SupportFragmentManager.BeginTransaction().Replace(Resource.Id.container_capture, _captureVideoFragment).Commit();
    }
    private void CreateVideoFragment()
    {
        _playFragment = new MediaPlayFragment();
        _playFragment.CustomVideoListener = this;
        // Loads the clip at the current index, so a resume restarts that clip rather than the
        // first.
        _playFragment.PrepareVideo(_mediaSources[_mediaIndex]);
        SupportFragmentManager.BeginTransaction().Replace(Resource.Id.container_video, _playFragment).Commit();
    }
    public override void OnBackPressed()
    {
        // Back is handled only in Playback mode; in the other modes the press is ignored.
        if (_mediaMode == MediaMode.Playback)
        {
            ResetPreparedStatus();
            SetResult(Result.Ok);
            Finish();
        }
    }
    private void AlignmentButtonClick(object sender, System.EventArgs e)
    {
        ResetPreparedStatus();
        // Closes the camera through the fragment, then returns _pathFileName under "output".
        _captureVideoFragment?.StopRecordingVideo();
        using (Intent intent = new Android.Content.Intent())
        {
            intent.PutExtra("output", _pathFileName);
            SetResult(Result.Ok, intent);
        }
        Finish();
    }
    protected override void OnPause()
    {
        // While the index has not passed the capture index, the temp recording is not complete and
        // is deleted; past it, the file is kept for encryption at the end.
        if (_mediaMode == MediaMode.PlaybackRecord && _mediaIndex <= _mediaCaptureIndex)
            _fileEncryptionManager.DeleteFile(_tempPathFileForRecording);

        base.OnPause();
    }
    public void OnPrepared(MediaPlayer mp)
    {
        PlaybackPrepared = true;
        Log.Debug("OnPreparedPlayback");
        // In PlaybackRecord this stays false until the recorder has also reported ready, so
        // whichever of the two callbacks arrives second calls Start.
        if (IsReady)
            Start();
    }
    public void OnStartPlayback()
    {
        Log.Debug("OnStartPlayback");
    }

    public void OnPausePlayback()
    {
    }

    public void OnResumePlayback()
    {
    }

    public void OnStopPlayback()
    {
        Log.Debug("OnStopPlayback");
    }

    public void OnCompletion(MediaPlayer mp)
    {
        ResetPreparedStatus();
        Log.Debug("OnCompletePlayback");

        // The clip that just ended was the captured one, so the recording ends with it.
        if (_recording)
        {
            _captureVideoFragment?.StopRecordingVideo();
            _recording = false;
        }

        // With three sources, finishing index 2 makes it 3, which is not below Length, so the
        // activity finishes.
        _mediaIndex++;
        if (_mediaIndex < _mediaSources.Length)
        {
            _playFragment.PrepareVideo(_mediaSources[_mediaIndex]);
            // Calls the fragment's OnResume directly so it loads the URI just prepared, then Start
            // plays it without waiting for IsReady.
            _playFragment.OnResume();
            Start();
        }
        else
        {
            if (_mediaMode == MediaMode.PlaybackRecord)
            {
                try
                {
                    // The temp recording is encrypted into the final path, and that path is
                    // returned under "output"; an IOException returns Canceled instead.
                    _fileEncryptionManager.EncryptAndSaveFile(_pathFileName, _tempPathFileForRecording);
                    using (Android.Content.Intent intent = new Android.Content.Intent())
                    {
                        intent.PutExtra("output", _pathFileName);
                        SetResult(Result.Ok, intent);
                    }
                }
                catch (System.IO.IOException e)
                {
                    Console.WriteLine(e.Message);
                    SetResult(Result.Canceled);
                }
            }
            else
            {
                SetResult(Result.Ok);
            }

            Finish();
        }
    }
    public void OnErrorPlayback(string errorMessage)
    {
        // Resolved before ShowDialog, which reads _localizer for the OK button text.
        _localizer = _resolver.Resolve<ILocalizer>();
        Log.Error(errorMessage);
        ShowDialog(_localizer.GetLocalizedString("dialogs.media-error-title"), _localizer.GetLocalizedString("dialogs.media-play-error"));
    }
    public void OnStopRecording()
    {
    }

    public void OnPreparedRecording()
    {
        RecorderPrepared = true;
        Log.Debug("OnPreparedRecording");
        if (IsReady)
            Start();
    }

    public void OnStartRecording()
    {
        Log.Debug($"OnStartRecording {BCL.DateTime.Now.ToString("hh.mm.ss.fff", System.Globalization.CultureInfo.InvariantCulture)}");
        // The captured clip starts only after the recorder has begun, so video and recording start
        // together.
        _playFragment.VideoView?.DisableMediaController();
        _playFragment.VideoView?.Start();
    }

    public void OnPauseRecording()
    {
    }

    public void OnResumeRecording()
    {
    }

    public void OnErrorRecording(string errorMessage)
    {
        _localizer = _resolver.Resolve<ILocalizer>();
        Log.Error(errorMessage);
        // In PlaybackRecord the partial recording is deleted; pressing OK in the dialog then
        // finishes the activity.
        if (_mediaMode == MediaMode.PlaybackRecord)
            _fileEncryptionManager.DeleteFile(_tempPathFileForRecording);

        ShowDialog(_localizer.GetLocalizedString("dialogs.media-error-title"), _localizer.GetLocalizedString("dialogs.media-capture-error"));
    }

    public void ShowDialog(string textTitle, string textMessage)
    {
        using (Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this))
        {
            alert.SetTitle(textTitle);
            alert.SetMessage(textMessage);
            alert.SetNeutralButton(_localizer.GetLocalizedString("buttons.ok"),
                    (senderAlert, args) =>
                    {
                        // Dismissing the error dialog ends the activity.
                        Finish();
                    });
            Dialog dialog = alert.Create();
            dialog.Show();
        }
    }

    public void Start()
    {
        Log.Debug($"Start");
        switch (_mediaMode)
        {
            case MediaMode.Playback:
                _playFragment.VideoView.ShowMediaController();
                _playFragment.VideoView.Start();
                break;
            case MediaMode.PlaybackRecord:
                _playFragment.VideoView.DisableMediaController();
                // At the capture index the clip is not started here; OnStartRecording starts it
                // once recording has begun. Other clips play directly with the controller
                // disabled. Alignment has no case, so Start does nothing in that mode.
                if (_mediaCaptureIndex == _mediaIndex)
                {
                    _recording = true;
                    _captureVideoFragment.StartRecordingVideo();
                }
                else
                {
                    _playFragment.VideoView.Start();
                }
                break;
        }
    }

    public bool IsReady
    {
        // Alignment is always ready, Playback needs the player prepared, and PlaybackRecord needs
        // both the player and the recorder.
        get => _mediaMode == MediaMode.PlaybackRecord && PlaybackPrepared && RecorderPrepared
            || _mediaMode == MediaMode.Playback && PlaybackPrepared
            || _mediaMode == MediaMode.Alignment;
    }

    private void ResetPreparedStatus()
    {
        PlaybackPrepared = false;
        RecorderPrepared = false;
    }
}
