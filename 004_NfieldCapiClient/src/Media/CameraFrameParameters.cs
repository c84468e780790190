namespace Nfield.Capi.Client.Media
{
    using Android.Content;

    #region Interfaces

    #endregion

    #region Implementations

    #endregion

    #region Android specific helper classes
    /// <summary>
    /// Plain settings holder for a camera frame: alignment, relative size and margin, an overlay
    /// image, page orientation and background colour. It has no logic, only defaults.
    /// </summary>
    public class CameraFrameParameters
    {
        #region Camera frame parameters

        #region Camera frame library specific parameters/options
        public Core.CommandParameters.Alignment AlignmentVertical { get; set; }
        public Core.CommandParameters.Alignment AlignmentHorizontal { get; set; }
        /// <summary>
        /// Defaults are a size of 0.5 and a margin of 0.25. Units are not defined here.
        /// </summary>
        public double Size { get; set; } = 0.5;
        public double Margin { get; set; } = 0.25;
        public Android.Net.Uri OverlayImagePath { get; set; }
        #endregion

        #region Native override options
        /// <summary>
        /// By default the page is landscape with a black background.
        /// </summary>
        public global::Android.Content.Res.Orientation PageOrientation { get; set; } = global::Android.Content.Res.Orientation.Landscape;

        public global::Android.Graphics.Color BackgroundColor { get; set; } = global::Android.Graphics.Color.Black;
        #endregion
        #endregion
    }
    #endregion
}
