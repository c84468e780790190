/*
 * Hosts a themed video player in a fragment. The layout is inflated under the app theme, and once
 * the view exists the custom video view is wired to the caller's event listener and to a media
 * controller. The media URI stored by PrepareVideo is handed to the view on every resume.
 * Exceptions during setup or loading go to the listener's OnErrorPlayback as messages instead of
 * propagating.
 */
using System;
using Android.Widget;
using AndroidX.Fragment.App;
using Android.OS;
using Android.Views;
using Nfield.Capi.Client.Resources;
using Nfield.Capi.Client.UI.VideoView;
using Nfield.Capi.Client.Forms.Core.Logging;
using TordeRia;
using Serilog;

namespace Nfield.Capi.Client
{
    public class MediaPlayFragment : Fragment
    {
        /// <summary>
        /// Playback controls attached to VideoView, created in OnViewCreated from a themed context.
        /// </summary>
        private MediaController MController { get; set; }
        public CustomVideoView VideoView { get; private set; }

        /// <summary>
        /// Must be assigned before the view is created: OnViewCreated checks it, and both error
        /// paths report through it.
        /// </summary>
        public ICustomVideoViewEventListener CustomVideoListener { get; set; }
        protected ILogger Log { get; private set; }

        /// <summary>
        /// Stored by PrepareVideo and applied only in OnResume, so a URI prepared after the
        /// fragment has resumed takes effect on the next resume.
        /// </summary>
        private Android.Net.Uri _nextMedia;

        public MediaPlayFragment()
        {
            Log = Logger.Instance.ForContext(GetType());
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // Cloning the inflater into a themed wrapper applies AppTheme to the inflated layout.
            // attachToRoot is false because the fragment framework adds the returned view itself.
            using (var contextThemeWrapper = new ContextThemeWrapper(Activity, Resource.Style.AppTheme))
            {
                return inflater?.CloneInContext(contextThemeWrapper)
                    ?.Inflate(Resource.Layout.fragment_media_play, container, false);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Any error is reported through OnErrorPlayback.")]
        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            // Kept outside the try block because the catch below reports through this same
            // listener.
            Ensure.ArgumentNotNull(CustomVideoListener, nameof(CustomVideoListener));

            try
            {
                VideoView = view?.FindViewById<CustomVideoView>(Resource.Id.customVideoView);
                // If the layout has no such view, setup stops here and no controller is created.
                if (VideoView == null)
                {
                    return;
                }
                // Drawable alpha runs from 0 to 255, so 50 leaves the background about 20% opaque.
                VideoView.Background?.SetAlpha(50);
                VideoView.SetCustomVideoViewEventListener(CustomVideoListener);
                using (var contextThemeWrapper = new ContextThemeWrapper(Activity, Resource.Style.AppTheme))
                {
                    // The controller is built from the themed context so its controls pick up
                    // AppTheme.
                    MController = new MediaController(contextThemeWrapper);
                    VideoView.SetMediaController(MController);
                }
            }
            catch (Exception exception)
            {
                CustomVideoListener.OnErrorPlayback(exception.Message);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Any error is reported through OnErrorPlayback.")]
        public override void OnResume()
        {
            base.OnResume();
            try
            {
                // Applies the URI from the last PrepareVideo call. Any exception while setting it
                // is passed to the listener as a message rather than escaping the lifecycle
                // callback.
                VideoView.SetVideoURI(_nextMedia);
            }
            catch (Exception exception)
            {
                CustomVideoListener.OnErrorPlayback(exception.Message);
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Only parses and stores the string; nothing reaches the video view until OnResume runs.
        /// </summary>
        public void PrepareVideo(string media)
        {
            _nextMedia = Android.Net.Uri.Parse(media);
        }
    }
}
