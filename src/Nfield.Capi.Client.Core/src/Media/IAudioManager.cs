/*
 * Covers a path-based recording bounded by maxDuration, a separate global recording with its own
 * restart and delete calls, and playback. IsRecording and IsPlaying let callers check the current
 * state.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public interface IAudioManager
    {
        void StartRecording(string mediaPath, int maxDuration);
        void StopRecording();

        void StartGlobalRecording(string mediaPath);
        void StopGlobalRecording();

        bool IsRecording { get; }
        bool IsPlaying { get; }

        void StopAndDeleteGlobalRecording();

        void RestartGlobalRecording();
        void ResetRefuseGlobalRecording();

        void StartPlayback(string mediaPath);
        void StopPlayback();

        string FileExtension { get; }

        void ClearAudio(string mediaPath);
    }
}
