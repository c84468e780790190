// Stand-in for the app's resource designer (_Microsoft.Android.Resource.Designer.Resource), which
// the Android build generates from the app's res/ folder, and for the platform's Android.Resource
// attribute ids. The app's resource files are not in the tree, so the ids and the layouts the
// code inflates are described here: each layout as the view tree its XML would declare.
using System.Collections.Generic;
using Android.Views;

namespace _Microsoft.Android.Resource.Designer
{
    public partial class Resource
    {
        private const int Match = ViewGroup.LayoutParams.MatchParent;
        private const int Wrap = ViewGroup.LayoutParams.WrapContent;

        public static class Id
        {
            public const int container_video = 0x7f080001;
            public const int container_capture = 0x7f080002;
            public const int container_next = 0x7f080003;
            public const int button_next = 0x7f080004;
            public const int media_video_view = 0x7f080005;
            public const int texture = 0x7f080006;
            public const int container_img = 0x7f080007;
            public const int overlay = 0x7f080008;
        }

        public static class Layout
        {
            public const int MediaPlayer = 0x7f0b0001;
            public const int MediaPlayFragment = 0x7f0b0002;
            public const int MediaCaptureVideoFragment = 0x7f0b0003;
        }

        public static class Style
        {
            public const int ActivityTheme = 0x7f100001;
            public const int Theme_Mediaplayer = 0x7f100002;
        }

        /// <summary>The view tree of each layout.</summary>
        public static IReadOnlyDictionary<int, LayoutNode> Layouts { get; } = new Dictionary<int, LayoutNode>
        {
            [Layout.MediaPlayer] = new LayoutNode("RelativeLayout", 0, Match, Match, null,
                new LayoutNode("FrameLayout", Id.container_video, Match, Match),
                new LayoutNode("FrameLayout", Id.container_capture, Match, Match),
                new LayoutNode("FrameLayout", Id.container_next, Wrap, Wrap, null,
                    new LayoutNode("Button", Id.button_next, Wrap, Wrap, "Next"))),
            [Layout.MediaPlayFragment] = new LayoutNode("FrameLayout", 0, Match, Match, null,
                new LayoutNode("Nfield.Capi.Client.UI.VideoView.CustomVideoView", Id.media_video_view, Match, Match)),
            [Layout.MediaCaptureVideoFragment] = new LayoutNode("RelativeLayout", 0, Match, Match, null,
                new LayoutNode("Nfield.Capi.Client.UI.VideoCapture.AutoFitTextureView", Id.texture, Wrap, Wrap),
                new LayoutNode("RelativeLayout", Id.container_img, Wrap, Wrap, null,
                    new LayoutNode("ImageView", Id.overlay, Match, Match))),
        };
    }
}

namespace Android
{
    /// <summary>The platform's own resource ids.</summary>
    public static class Resource
    {
        public static class Attribute
        {
            public const int StateEnabled = 16842910;
            public const int StatePressed = 16842919;
        }
    }
}
