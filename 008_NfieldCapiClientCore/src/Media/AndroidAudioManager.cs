/*
 * Drives audio recording and playback through the injected recorder and player. Each end is
 * reported to the web client by running a JavaScript call under NFIELD.CLIENT through the evaluate
 * plugin. The end of a recording is reported as captureCompleted with the quoted media path, and
 * the end of playback as playbackCompleted with null. A notification follows both an explicit stop
 * request and the stop callback handed to the recorder or player.
 */
namespace Nfield.Capi.Client.Core.Media
{
    using System.Globalization;
    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;
    using Nfield.Capi.Client.Core.Plugins;

    [Binding(typeof(IAudioManager))]
    internal class AndroidAudioManager : IAudioManager
    {
        private readonly IActionsLog _log;
        private readonly IEvaluatePlugin _evaluatePlugin;
        private readonly IAudioPlayer _audioPlayer;
        private readonly IAudioRecorder _audioRecorder;

        public AndroidAudioManager(IActionsLog log, IEvaluatePlugin evaluatePlugin, IAudioPlayer audioPlayer, IAudioRecorder audioRecorder)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(evaluatePlugin, "evaluatePlugin");
            Ensure.ArgumentNotNull(audioPlayer, "audioPlayer");
            Ensure.ArgumentNotNull(audioRecorder, "audioRecorder");

            this._log = log.GetLogger(this.GetType().Name);
            this._evaluatePlugin = evaluatePlugin;
            this._audioPlayer = audioPlayer;
            this._audioRecorder = audioRecorder;
        }

        private void InvokeCallback(string methodName, string parameters)
        {
            // Example: "AudioRecorder.playbackCompleted" with parameters "null" yields
            // "NFIELD.CLIENT.AudioRecorder.playbackCompleted(null);"; the invariant culture keeps
            // the formatting independent of device locale.
            var script = string.Format(CultureInfo.InvariantCulture, "NFIELD.CLIENT.{0}({1});", methodName, parameters);
            this._evaluatePlugin.ExecuteScript(script);
        }

        public void StartRecording(string mediaPath, int maxDuration)
        {
            this._log.Debug("start recording. MaxDuration is: {0} seconds", maxDuration);
            // The lambda captures mediaPath, so a stop signalled by the recorder reports the same
            // path that was passed here.
            System.Action onRecordingStopCallback = () => { NotifyRecordingStopped(mediaPath); };
            this._audioRecorder.Start(mediaPath, maxDuration, onRecordingStopCallback);
        }

        public void StopRecording(string mediaPath)
        {
            this._log.Debug("stop recording");
            this._audioRecorder.StopRecording();
            // The client is notified here directly after the stop, apart from the callback given
            // in StartRecording.
            NotifyRecordingStopped(mediaPath);
        }

        public void StartPlayback(string mediaPath)
        {
            this._log.Debug("start playback");
            System.Action onPlaybackStopCallback = () => { NotifyPlaybackStopped(); };
            this._audioPlayer.Play(mediaPath, onPlaybackStopCallback);
        }

        public void StopPlayback()
        {
            this._log.Debug("stop playback");
            this._audioPlayer.StopPlaying();
            NotifyPlaybackStopped();
        }

        private void NotifyRecordingStopped(string mediaPath)
        {
            // Backslashes are doubled before quotes are escaped, so the path fits inside a
            // single-quoted JavaScript string; the reverse order would double the backslash just
            // added before each quote. Example: C:\a'b becomes C:\\a\'b, and a null path is sent
            // as ''.
            var escapedPath = (mediaPath ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            InvokeCallback("AudioRecorder.captureCompleted", string.Format(CultureInfo.InvariantCulture, "'{0}'", escapedPath));
        }

        private void NotifyPlaybackStopped()
        {
            InvokeCallback("AudioRecorder.playbackCompleted", "null");
        }
    }
}
