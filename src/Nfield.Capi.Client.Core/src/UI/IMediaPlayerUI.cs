/*
 * Contract for showing a player for a media path and MIME type, with a MediaCompleted event.
 */
using System;

namespace Nfield.Capi.Client.Core.UI
{
    public interface IMediaPlayerUI
    {
        event EventHandler MediaCompleted;

        void Show(string mediaPath,string mimeType);
    }
}
