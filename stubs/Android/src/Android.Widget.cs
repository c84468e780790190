// Stand-in for Android.Widget: layouts, text views and buttons, image views, and the video view
// with its media controller (playback goes through the device's MediaPlayer).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Media;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum LayoutRules
    {
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15,
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context)
            : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            private readonly HashSet<LayoutRules> _rules = new HashSet<LayoutRules>();

            public LayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source)
                : base(source)
            {
                if (source is LayoutParams relative)
                {
                    _rules.UnionWith(relative._rules);
                }
            }

            public IReadOnlyCollection<LayoutRules> Rules => _rules;

            public void AddRule(LayoutRules verb) => _rules.Add(verb);
        }
    }

    public class TextView : View
    {
        public TextView(Context context)
            : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public string Text { get; set; } = string.Empty;

        public ColorStateList TextColors { get; private set; } = ColorStateList.ValueOf(Color.Black);

        public void SetTextColor(ColorStateList colors) => TextColors = colors;

        public void SetTextColor(Color color) => TextColors = ColorStateList.ValueOf(color);
    }

    public class Button : TextView
    {
        public Button(Context context)
            : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context)
            : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public Android.Net.Uri ImageUri { get; private set; }

        /// <summary>
        /// Only keeps the URI; Android's ImageView loads and draws the image.
        /// </summary>
        public void SetImageURI(Android.Net.Uri uri) => ImageUri = uri;
    }

    public class SurfaceView : View
    {
        public SurfaceView(Context context)
            : base(context)
        {
        }

        public SurfaceView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public SurfaceView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        public SurfaceView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected SurfaceView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

    /// <summary>Plays one video through a MediaPlayer, preparing it as soon as the URI is set.</summary>
    public class VideoView : SurfaceView
    {
        private MediaPlayer _player;
        private MediaPlayer.IOnCompletionListener _completionListener;
        private MediaPlayer.IOnPreparedListener _preparedListener;

        public VideoView(Context context)
            : base(context)
        {
        }

        public VideoView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public VideoView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        public VideoView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected VideoView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public MediaController MediaController { get; private set; }

        public virtual bool IsPlaying => _player?.IsPlaying ?? false;

        public virtual int Duration => _player?.Duration ?? -1;

        public void SetOnCompletionListener(MediaPlayer.IOnCompletionListener listener) => _completionListener = listener;

        public void SetOnPreparedListener(MediaPlayer.IOnPreparedListener listener) => _preparedListener = listener;

        /// <summary>
        /// Only stores the controller; Android's VideoView also anchors it to the view and enables
        /// it.
        /// </summary>
        public virtual void SetMediaController(MediaController controller) => MediaController = controller;

        public virtual void SetVideoURI(Android.Net.Uri uri)
        {
            _player?.Release();
            var player = _player = new MediaPlayer();
            player.Prepared += (sender, args) => _preparedListener?.OnPrepared(player);
            player.Completion += (sender, args) => _completionListener?.OnCompletion(player);
            player.SetDataSource(uri.Scheme == "file" ? uri.Path : uri.ToString());
            player.PrepareAsync();
        }

        public virtual void Start() => _player?.Start();

        public virtual void Pause() => _player?.Pause();

        public virtual void Resume() => _player?.Start();

        public virtual void StopPlayback()
        {
            _player?.Stop();
            _player?.Release();
            _player = null;
        }
    }

    public class MediaController : FrameLayout
    {
        public MediaController(Context context)
            : base(context)
        {
        }

        public MediaController(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public MediaController(Context context, bool useFastForward)
            : base(context)
        {
            UseFastForward = useFastForward;
        }

        protected MediaController(IntPtr javaReference, JniHandleOwnership transfer)
            : base(null)
        {
        }

        public bool UseFastForward { get; }

        public bool IsShowing { get; private set; }

        /// <summary>
        /// Show and Hide only flip IsShowing; Android's controller adds and removes its window, and
        /// Show also hides it after a timeout.
        /// </summary>
        public virtual void Show() => IsShowing = true;

        public virtual void Hide() => IsShowing = false;
    }
}

namespace AndroidX.AppCompat.Widget
{
    /// <summary>The native view behind MAUI's Entry and Editor.</summary>
    public class AppCompatEditText : Android.Widget.EditText
    {
        public AppCompatEditText(Context context)
            : base(context)
        {
        }

        public AppCompatEditText(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }
}
