/*
 * Callbacks for recording events: start, pause, resume, stop, prepared, and error with a message.
 */
namespace Nfield.Capi.Client.UI.VideoView;

public interface IVideoCaptureEventListener
{
    void OnStartRecording();
    void OnPauseRecording();
    void OnResumeRecording();
    void OnStopRecording();
    void OnPreparedRecording();
    void OnErrorRecording(string errorMessage);
}
