/*
 * Media modes with explicit values; None is zero and so the default.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public enum MediaMode
    {
        None = 0,
        Playback = 1,
        PlaybackRecord = 2,
        Alignment = 3
    }
}
