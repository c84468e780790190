/*
 * Kinds of media, photo, audio and video, numbered 0, 1 and 2.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    public enum MediaType
    {
        Photo,
        Audio,
        Video
    }
}
