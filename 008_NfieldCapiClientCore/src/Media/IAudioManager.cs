/*
 * Records and plays audio files using an encryption key: recordings with a maximum duration, a
 * separate global recording that can be stopped, deleted, restarted or reset, and playback, with
 * flags for current activity and the file extension used.
 */
namespace Nfield.Capi.Client.Core.Media
{
    public interface IAudioManager
    {
        void StartRecording(string mediaPath, int maxDuration, string encryptionKey);
        void StopRecording();
        void StartGlobalRecording(string mediaPath, string encryptionKey);
        void StopGlobalRecording();
        bool IsRecording { get; }
        bool IsPlaying { get; }
        void StopAndDeleteGlobalRecording();
        void RestartGlobalRecording();
        void ResetRefuseGlobalRecording();
        void StartPlayback(string mediaPath, string encryptionKey);
        void StopPlayback();
        string FileExtension { get; }
        void ClearAudio(string mediaPath);
    }
}
