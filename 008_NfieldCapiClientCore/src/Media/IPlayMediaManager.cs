/*
 * Contract for playing a media file by path and MIME type, reporting success, and reading its
 * duration.
 */
using System;

namespace Nfield.Capi.Client.Core.Media
{
    public interface IPlayMediaManager
    {
        Boolean Play(String mediaPath, string mimeType);

        int GetMediaDuration(String mediaPath);
    }
}
