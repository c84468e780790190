/*
 * Playback callbacks for a custom video view. They combine MediaPlayer completion and prepared
 * events with start, pause, resume, stop and error notifications.
 */
using Android.Media;

namespace Nfield.Capi.Client.UI.VideoView
{
    public interface ICustomVideoViewEventListener : MediaPlayer.IOnCompletionListener, MediaPlayer.IOnPreparedListener
    {
        void OnStartPlayback();
        void OnPausePlayback();
        void OnResumePlayback();
        void OnStopPlayback();
        void OnErrorPlayback(string errorMessage);
    }
}
