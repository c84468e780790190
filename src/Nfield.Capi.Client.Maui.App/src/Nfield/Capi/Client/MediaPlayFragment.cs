/*
 * Shows one video in a themed CustomVideoView with a MediaController attached. The host sets
 * CustomVideoListener and calls PrepareVideo with a URI string, and OnResume then loads that URI
 * into the view, so PrepareVideo has to run before the fragment resumes. MediaPlayerActivity also
 * calls PrepareVideo followed by OnResume directly to switch to the next clip without creating a
 * new fragment. Failures while wiring the view or setting the URI go to OnErrorPlayback instead of
 * being thrown.
 */
using System.Diagnostics.CodeAnalysis;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using TordeRia;
using Nfield.Capi.Client.Maui.Core.Logging;
using Nfield.Capi.Client.UI.VideoView;
using Serilog;
using _Microsoft.Android.Resource.Designer;
using View = Android.Views.View;

namespace Nfield.Capi.Client;

public class MediaPlayFragment : Fragment
{
    private Android.Net.Uri _nextMedia;

    private MediaController MController { get; set; }
    public CustomVideoView VideoView { get; private set; }
    public ICustomVideoViewEventListener CustomVideoListener { get; set; }
    protected ILogger Log { get; private set; }

    public MediaPlayFragment()
    {
        Log = Logger.Instance.ForContext(GetType());
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        using (var contextThemeWrapper = new ContextThemeWrapper(Activity, Resource.Style.Theme_Mediaplayer))
        {
            // The inflater is cloned into a context wrapped with the media player theme, so the
            // inflated layout takes its styles from that theme.
            var localInflater = inflater?.CloneInContext(contextThemeWrapper);
            return localInflater?.Inflate(Resource.Layout.MediaPlayFragment, container, false);
        }
    }

    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Any error is reported through OnErrorPlayback.")]
    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        Ensure.ArgumentNotNull(CustomVideoListener, "CustomVideoListener");

        try
        {
            VideoView = view?.FindViewById<CustomVideoView>(Resource.Id.media_video_view);
            // Drawable alpha runs from 0 to 255, so 50 leaves the background about 20% opaque.
            VideoView?.Background?.SetAlpha(50);
            // Without the view there is nothing to attach the listener or the controller to, so
            // setup stops here.
            if (VideoView == null)
                return;

            VideoView.SetCustomVideoViewEventListener(CustomVideoListener);
            using (var contextThemeWrapper = new ContextThemeWrapper(Activity, Resource.Style.Theme_Mediaplayer))
            {
                MController = new MediaController(contextThemeWrapper);
                VideoView.SetMediaController(MController);
            }
        }
        catch (Exception e)
        {
            CustomVideoListener.OnErrorPlayback(e.Message);
        }
    }

    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Any error is reported through OnErrorPlayback.")]
    public override void OnResume()
    {
        base.OnResume();
        try
        {
            // Uses whatever URI the last PrepareVideo call parsed; each call replaces the previous
            // one.
            VideoView.SetVideoURI(_nextMedia);
        }
        catch (Exception e)
        {
            CustomVideoListener.OnErrorPlayback(e.Message);
        }
    }
    public override void OnDestroy()
    {
        base.OnDestroy();
    }
    public void PrepareVideo(string media)
    {
        // Only stores the parsed URI; nothing is loaded until OnResume passes it to the view.
        _nextMedia = Android.Net.Uri.Parse(media);
    }
}
