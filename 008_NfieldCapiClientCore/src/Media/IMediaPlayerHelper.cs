/*
 * Contract returning a media file's duration as an int; no unit is fixed here.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public interface IMediaPlayerHelper
    {
        int MediaDuration(string mediaPath);
    }
}
