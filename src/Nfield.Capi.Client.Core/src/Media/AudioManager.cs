/*
 * Drives one shared audio recorder and player for two kinds of recording: question recordings
 * saved to a path the caller gives, and a long background ("global") recording that is cut into
 * numbered segments around them. Each recording goes to a temp file next to the current media
 * path, and on stop the file encryption manager signs and encrypts it to its final path. Playback
 * decrypts to a temp copy, which is deleted when playback stops. Completion is reported to the
 * page by running OBDETEC.CLIENT.AudioRecorder scripts through the evaluate plugin. All methods
 * share the fields below, so the order of start and stop calls decides which path a recording is
 * saved under.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using TordeRia.Nfield.Signing;
using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.Core.Plugins;
using Serilog;
using System;
using System.Globalization;

namespace Nfield.Capi.Client.Core.Media
{
    [Binding(typeof(IAudioManager), Behavior = BindingBehavior.Singleton)]
    internal class AudioManager : IAudioManager
    {
        /// <summary>
        /// 4 * 60 * 60 = 14400 seconds, the maximum duration passed to the recorder for every
        /// global recording.
        /// </summary>
        internal const int MaxGlobalRecordingTime = 4 * 60 * 60;
        private readonly ILogger _log;
        private readonly IEvaluatePlugin _evaluatePlugin;
        private readonly IAudioPlayer _audioPlayer;
        private readonly IAudioRecorder _audioRecorder;
        private readonly IFileEncryptionManager _fileEncryptionManager;

        private string _mediaPath;

        /// <summary>
        /// One temp path serves both kinds of recording, because the recorder runs one recording at
        /// a time; save, delete and resume all read it.
        /// </summary>
        private string _tempPathFileForRecording;

        private string _tempPathFileForPlaying;

        /// <summary>
        /// Set while a global recording is wanted. It is the base for segment names in
        /// SaveGlobalRecording, and RecordingStopped resumes global recording only when it is set.
        /// </summary>
        private string _globalMediaPath;

        /// <summary>
        /// This is a count, not a flag: each StopAndDeleteGlobalRecording adds one and each
        /// RestartGlobalRecording removes one. StartGlobalRecording proceeds only while the count
        /// is not above zero, and a segment is saved only while it equals zero.
        /// </summary>
        private int _globalRecordingRefused;

        /// <summary>
        /// Lets StopRecording ignore a running global recording, and lets
        /// StopAndDeleteGlobalRecording leave a question recording running.
        /// </summary>
        private bool _isQuestionRecording;

        public string FileExtension => "mpeg4";

        public AudioManager(ILogger log, IEvaluatePlugin evaluatePlugin, IAudioPlayer audioPlayer, IAudioRecorder audioRecorder, IFileEncryptionManager fileEncryptionManager)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(evaluatePlugin, "evaluatePlugin");
            Ensure.ArgumentNotNull(audioPlayer, "audioPlayer");
            Ensure.ArgumentNotNull(audioRecorder, "audioRecorder");
            Ensure.ArgumentNotNull(fileEncryptionManager, "fileEncryptionManager");
            _log = log.ForContext(GetType());
            _evaluatePlugin = evaluatePlugin;
            _audioPlayer = audioPlayer;
            _audioRecorder = audioRecorder;
            _fileEncryptionManager = fileEncryptionManager;
        }

        /// <summary>
        /// The temp file is placed beside _mediaPath, so callers set _mediaPath first. The recorder
        /// receives the matching stop callback. Errors are logged and swallowed, and
        /// _isQuestionRecording then keeps its old value.
        /// </summary>
        private void StartRecording(int maxDurationInSeconds, bool globalRecording)
        {
            _log.WithCustomProperty("maxDurationInSeconds", maxDurationInSeconds).Debug("start recording");
            Action callback = globalRecording ? new Action(GlobalRecordingStopped) : new Action(RecordingStopped);

            try
            {
                _tempPathFileForRecording = _fileEncryptionManager.GetTempFilePath(_mediaPath, FileExtension);
                _audioRecorder.Start(_tempPathFileForRecording, maxDurationInSeconds, callback);
                _isQuestionRecording = !globalRecording;
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error starting recording");
            }
        }

        /// <summary>
        /// Whatever is recording is stopped and saved as a global segment before _mediaPath is
        /// replaced. _globalMediaPath is kept, so RecordingStopped can resume global recording
        /// afterwards.
        /// </summary>
        public void StartRecording(string mediaPath, int maxDuration)
        {
            if (IsRecording)
            {
                StopAudioRecording();
                SaveGlobalRecording();
            }

            _mediaPath = mediaPath;
            StartRecording(maxDuration, false);
        }

        private void StopAudioRecording()
        {
            _log.Debug("stop recording");
            _audioRecorder.StopRecording();
        }

        /// <summary>
        /// Does nothing while only a global recording runs. After a manual stop, RecordingStopped
        /// is called directly to save the file and notify the page.
        /// </summary>
        public void StopRecording()
        {
            if (!_isQuestionRecording)
            {
                return;
            }
            StopAudioRecording();
            RecordingStopped();
        }

        /// <summary>
        /// Both paths are set, so the temp file and later segment names derive from the global
        /// path.
        /// </summary>
        public void StartGlobalRecording(string mediaPath)
        {
            if (IsRecording)
            {
                StopGlobalRecording();
            }
            if (_globalRecordingRefused > 0)
            {
                return;
            }
            _globalMediaPath = mediaPath;
            _mediaPath = mediaPath;
            StartRecording(MaxGlobalRecordingTime, true);
        }

        private void SaveGlobalRecording()
        {
            // Picks the first free segment name. With a global path "m/int1", it tries
            // "m/int1-1.mpeg4", then "m/int1-2.mpeg4", and so on until FileExists is false. This
            // overwrites _mediaPath.
            if (!string.IsNullOrEmpty(_globalMediaPath) && _globalRecordingRefused==0)
            {
                int i = 1;
                while (true)
                {
                    _mediaPath = string.Format(CultureInfo.InvariantCulture, "{0}-{1}.{2}", _globalMediaPath, i, FileExtension);
                    if (!_fileEncryptionManager.FileExists(_mediaPath))
                    {
                        break;
                    }
                    i++;
                }

                _fileEncryptionManager.EncryptAndSaveFile(_mediaPath, _tempPathFileForRecording);
            }
            else
            {
                // A refused or absent global recording is discarded rather than saved.
                _globalMediaPath = null;
                _fileEncryptionManager.DeleteFile(_tempPathFileForRecording);
            }
        }

        /// <summary>
        /// The temp file is also deleted when nothing was recording.
        /// </summary>
        public void StopGlobalRecording()
        {
            if (IsRecording)
            {
                StopAudioRecording();
                GlobalRecordingStopped();
            }
            _fileEncryptionManager.DeleteFile(_tempPathFileForRecording);
        }

        public bool IsRecording => _audioRecorder.IsRecording;

        public bool IsPlaying => _audioPlayer.IsPlaying;

        /// <summary>
        /// Stops only a running global recording. Because the count is now above zero,
        /// GlobalRecordingStopped deletes the segment instead of saving it.
        /// </summary>
        public void StopAndDeleteGlobalRecording()
        {
            _globalRecordingRefused++;
            if (IsRecording && !_isQuestionRecording)
            {
                StopGlobalRecording();
            }
        }

        /// <summary>
        /// Only undoes one refusal; it does not start recording itself.
        /// </summary>
        public void RestartGlobalRecording()
        {
            _globalRecordingRefused--;
        }

        public void ResetRefuseGlobalRecording()
        {
            _globalRecordingRefused = 0;
        }

        /// <summary>
        /// Failures are logged and swallowed, so no playbackCompleted callback is sent for them.
        /// </summary>
        public void StartPlayback(string mediaPath)
        {
            _log.Debug("start playback");
            var stoppedAction = new Action(PlaybackStopped);

            try
            {
                _mediaPath = mediaPath;
                _tempPathFileForPlaying = _fileEncryptionManager.DecryptFile(_mediaPath);
                _audioPlayer.Play(_tempPathFileForPlaying, stoppedAction);
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error starting playback");
            }
        }

        public void StopPlayback()
        {
            if (IsPlaying)
            {
                _log.Debug("stop playback");
                _audioPlayer.StopPlaying();
                PlaybackStopped();
            }
        }

        private void GlobalRecordingStopped()
        {
            SaveGlobalRecording();
            _globalMediaPath = null;
        }

        /// <summary>
        /// Saves first, then notifies the page, then resumes global recording if allowed. The
        /// resumed recording's temp file lies beside the question's path, because _mediaPath is not
        /// reset here.
        /// </summary>
        private void RecordingStopped()
        {
            _isQuestionRecording = false;
            _fileEncryptionManager.EncryptAndSaveFile(_mediaPath, _tempPathFileForRecording);

            NotifyRecordingComplete();
            if (!string.IsNullOrEmpty(_globalMediaPath) && _globalRecordingRefused == 0)
            {
                StartRecording(MaxGlobalRecordingTime, true);
            }
        }
        
        /// <summary>
        /// Sends only the text after the last '/'. For example, "media/q1.mpeg4" becomes
        /// "'q1.mpeg4'". A path without '/' is sent whole, since LastIndexOf returns -1 and -1 + 1
        /// = 0. An empty path sends ''.
        /// </summary>
        private void NotifyRecordingComplete()
        {
            var fileName = string.Empty;
            if (!_mediaPath.IsNullOrEmpty())
            {
                var fullPath = _mediaPath;
                var startIndex = fullPath.LastIndexOf('/') + 1;
                fileName = fullPath.Substring(startIndex, fullPath.Length - startIndex);
            }
            InvokeCallback("AudioRecorder.captureCompleted", string.Format(CultureInfo.InvariantCulture, "'{0}'", fileName));
        }

        /// <summary>
        /// Removes the decrypted copy made by StartPlayback before telling the page that playback
        /// ended.
        /// </summary>
        private void PlaybackStopped()
        {
            _fileEncryptionManager.DeleteFile(_tempPathFileForPlaying);
            InvokeCallback("AudioRecorder.playbackCompleted", "null");
        }

        /// <summary>
        /// Builds, for example, "OBDETEC.CLIENT.AudioRecorder.playbackCompleted(null);". Parameters
        /// are inserted as they are, so callers add quotes around strings themselves.
        /// </summary>
        private void InvokeCallback(string methodName, string parameters)
        {
            string script = string.Format(CultureInfo.InvariantCulture, "OBDETEC.CLIENT.{0}({1});", methodName, parameters);
            _evaluatePlugin.ExecuteScript(script);
        }
        /// <summary>
        /// Only logs; the file at mediaPath is left in place.
        /// </summary>
        public void ClearAudio(string mediaPath)
        {
            _log.Debug("clear Audio - do not remove the file");
        }
    }
}
