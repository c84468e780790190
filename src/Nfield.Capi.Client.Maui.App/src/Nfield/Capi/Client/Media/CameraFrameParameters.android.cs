using Android.Content.Res;
using Android.Graphics;
using Android.Net;
using Nfield.Capi.Client.Core.CommandParameters;
using Color = Android.Graphics.Color;
using Uri = Android.Net.Uri;

namespace Nfield.Capi.Client.Media
{
    /// <summary>
    /// Wrapper class for the initialization parameters of <see cref="CameraFrame"/>.
    /// </summary>
    public class CameraFrameParameters
    {
        /// <summary>
        /// Gets or sets the URI of the image file to be used as the overlay image. The image must contain some transparent areas to make the background visible.
        /// </summary>
        public Uri OverlayImagePath { get; set; }

        /// <summary>
        /// Gets or sets the width of the overlaying frame image relatively to the width of the frame itself. 
        /// Valid range is 0 to 1, value 1 gives you the whole width, 0.5 sets the frame to 50% of width. Width set to 1 overlays the whole frame.
        /// The value is truncated if necessary. Default value is 0.5.
        /// </summary>
        public double Size { get; set; } = 0.5;

        /// <summary>
        /// Gets or set the overlaying frame image vertical margins relatively to the top or bottom border of the frame applied.
        /// Valid range is 0 to 0.5, 0 gives you the whole width, 0.5 gives you the margin equal to the half of the height, which is exactly in the middle.
        /// The value is truncated if necessary. Default value is 0.25.
        /// </summary>
        public double Margin { get; set; } = 0.25;

        /// <summary>
        /// Gets or sets the pixel alignment for the image on the vertical axis.
        /// Use <see cref="Alignment.Start"/> value to align to top, <see cref="Alignment.End"/> value to align to bottom. Default value is <see cref="Alignment.Start"/>.
        /// </summary>
        public Alignment AlignmentVertical { get; set; } = Alignment.Start;

        /// <summary>
        /// Gets or sets the pixel alignment for the image on the horizontal axis.
        /// Use <see cref="Alignment.Start"/> value to align to left, <see cref="Alignment.End"/> value to align to right. Default value is <see cref="Alignment.Start"/>.
        /// </summary>
        public Alignment AlignmentHorizontal { get; set; } = Alignment.Start;

        /// <summary>
        /// Gets or sets the page orientation. Use <see cref="Orientation"/> value to define orientation or leave the default value, <see cref="Orientation.Landscape"/>.
        /// </summary>
        public Orientation PageOrientation { get; set; } = Orientation.Landscape;

        /// <summary>
        /// Gets or sets the background color. Use <see cref="Color"/> value to define a custom color or leave the default value, <see cref="Color.Black"/>.
        /// </summary>
        public Color BackgroundColor { get; set; } = Color.Black;
    }
}
