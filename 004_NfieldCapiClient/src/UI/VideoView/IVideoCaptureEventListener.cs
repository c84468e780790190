/*
 * Callbacks a video recorder raises when recording is prepared, started, paused, resumed, stopped,
 * or fails with a message.
 */
namespace Nfield.Capi.Client.UI.VideoView
{
    public interface IVideoCaptureEventListener
    {
        void OnStartRecording();
        void OnPauseRecording();
        void OnResumeRecording();
        void OnStopRecording();
        void OnPreparedRecording();
        void OnErrorRecording(string errorMessage);
    }
}
