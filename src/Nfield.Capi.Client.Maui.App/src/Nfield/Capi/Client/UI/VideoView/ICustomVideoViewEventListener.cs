/*
 * Receives video playback events: MediaPlayer completion and prepared through the inherited
 * Android listeners, plus start, pause, resume, stop and error.
 */
using Android.Media;

namespace Nfield.Capi.Client.UI.VideoView;

public interface ICustomVideoViewEventListener : MediaPlayer.IOnCompletionListener, MediaPlayer.IOnPreparedListener
{
    void OnStartPlayback();
    void OnPausePlayback();
    void OnResumePlayback();
    void OnStopPlayback();
    void OnErrorPlayback(string errorMessage);
}
