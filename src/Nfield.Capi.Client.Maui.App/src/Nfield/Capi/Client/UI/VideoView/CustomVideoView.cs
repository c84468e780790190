/*
 * VideoView that reports start, pause, resume and stop to an ICustomVideoViewEventListener after
 * calling the base method. It keeps the MediaController it is given so callers can show, hide or
 * toggle the controller's visibility.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Android.Media.MediaPlayer;

namespace Nfield.Capi.Client.UI.VideoView;

public class CustomVideoView : Android.Widget.VideoView
{
    ICustomVideoViewEventListener VideoViewListener { get; set; }
    MediaController Controller { get; set; }

    protected CustomVideoView(IntPtr javaReference, JniHandleOwnership transfer)
        : base(javaReference, transfer) {}
        
    public CustomVideoView(Context context) : base(context) {}
        
    public CustomVideoView(Context context, IAttributeSet attributeSet)
        : base(context, attributeSet) {}
        
    public CustomVideoView(Context context, IAttributeSet attributeSet, int definedStyleAttribute)
        : base(context, attributeSet, definedStyleAttribute) {}
        
    public CustomVideoView(
        Context context,
        IAttributeSet attributeSet,
        int definedStyleAttribute,
        int definedStyleResource)
        : base(context, attributeSet, definedStyleAttribute, definedStyleResource) {}

    public void SetCustomVideoViewEventListener(ICustomVideoViewEventListener eventListener)
    {
        VideoViewListener = eventListener;
        // The listener must also implement MediaPlayer's completion and prepared listener
        // interfaces; otherwise these casts throw InvalidCastException.
        SetOnCompletionListener((IOnCompletionListener)VideoViewListener);
        SetOnPreparedListener((IOnPreparedListener)VideoViewListener);
    }
    
    public override void SetMediaController(MediaController controller)
    {
        // Kept so the show, hide and visibility methods below can reach the controller.
        Controller = controller;
        base.SetMediaController(Controller);
    }
        
    public override void Start()
    {
        // A call while already playing returns early, so OnStartPlayback is not raised twice for
        // one playback.
        if (IsPlaying) return;
        base.Start();
        VideoViewListener?.OnStartPlayback();
    }
        
    public override void Pause()
    {
        base.Pause();
        VideoViewListener?.OnPausePlayback();
    }
        
    public override void Resume()
    {
        base.Resume();
        VideoViewListener?.OnResumePlayback();
    }
        
    public override void StopPlayback()
    {
        base.StopPlayback();
        VideoViewListener?.OnStopPlayback();
    }
        
    public void DisableMediaController()
    {
        // Unlike Show and Hide, the visibility methods have no null check and need
        // SetMediaController to have been called first.
        Controller.Visibility = ViewStates.Gone;
    }
        
    public void EnableMediaController()
    {
        Controller.Visibility = ViewStates.Visible;
    }
        
    public void ShowMediaController()
    {
        // Does nothing when no controller has been set.
        Controller?.Show();
    }
        
    public void HideMediaController()
    {
        Controller?.Hide();
    }
}
