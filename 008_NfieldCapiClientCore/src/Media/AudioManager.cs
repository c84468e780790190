/*
 * Records, saves, plays back and deletes audio answers, alongside an optional long-running
 * background "global" recording. Audio is captured into a fixed-name temp file beside the target
 * path. When capture stops, SaveRecordedFile writes a .hmac512 companion and the encrypted audio,
 * then removes the temp file. Starting a question recording while something records stops that
 * recording and saves it as a numbered global piece first. After the question recording ends, the
 * global recording resumes unless it is refused. Playback decrypts into a second temp file that is
 * deleted when playback stops. The single instance keeps mutable path and key fields that every
 * operation overwrites, so calls share this state.
 */
namespace Nfield.Capi.Client.Core.Media
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Text;

    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Localization;
    using Nfield.Capi.Client.Core.Plugins;
    using Nfield.Capi.Client.Core.Utilities;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;
    using TordeRia.Nfield.Signing;

    using Serilog;

    [Binding(typeof(IAudioManager), Behavior = BindingBehavior.Singleton)]
    internal class AudioManager : IAudioManager
    {
        /// <summary>
        /// Used as the recorder's maximum duration for every global recording. The log in
        /// StartRecording labels this value as seconds.
        /// </summary>
        internal const int MaxGlobalRecordingTime = 14400; // 4 hours

        private readonly ILogger _log;
        private readonly IEvaluatePlugin _evaluatePlugin;
        private readonly IAudioPlayer _audioPlayer;
        private readonly IAudioRecorder _audioRecorder;
        private readonly IEncryptionFacade _encryptionFacade;
        private readonly IFileAccess _fileAccess;
        private readonly IPathProvider _pathProvider;
        private readonly IDataSigner _dataSigner;

        /// <summary>
        /// Target of the current operation. Recording, playback, clearing and the numbered-name
        /// search in SaveGlobalRecording all overwrite it, so it only reflects the last of these.
        /// </summary>
        private string _mediaPath;
        /// <summary>
        /// Set when a recording starts. DeleteTemp resets it to null, which means there is no
        /// pending capture to delete.
        /// </summary>
        private string _tempPathFileForRecording;
        private string _tempPathFileForPlaying;
        private string _encryptionKey;

        /// <summary>
        /// Base path for global recording pieces. A non-empty value means a global recording is
        /// running or should resume after a question recording.
        /// </summary>
        private string _globalMediaPath;
        private string _globalEncryptionKey;
        /// <summary>
        /// StopAndDeleteGlobalRecording increments this count, RestartGlobalRecording decrements it
        /// and ResetRefuseGlobalRecording zeroes it. A positive value blocks starting a global
        /// recording, and any value other than zero blocks resuming or saving one.
        /// </summary>
        private int _globalRecordingRefused;

        public AudioManager(
            ILogger log,
            IEvaluatePlugin evaluatePlugin,
            IAudioPlayer audioPlayer,
            IAudioRecorder audioRecorder,
            IEncryptionFacade encryptionFacade,
            IFileAccess fileAccess,
            IPathProvider pathProvider,
            IDataSigner dataSigner)
        {
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(evaluatePlugin, "evaluatePlugin");
            Ensure.ArgumentNotNull(audioPlayer, "audioPlayer");
            Ensure.ArgumentNotNull(audioRecorder, "audioRecorder");
            Ensure.ArgumentNotNull(encryptionFacade, "encryptionFacade");
            Ensure.ArgumentNotNull(fileAccess, "fileAccess");
            Ensure.ArgumentNotNull(pathProvider, "pathProvider");
            Ensure.ArgumentNotNull(dataSigner, "dataSigner");

            this._log = log.ForContext(this.GetType());
            this._evaluatePlugin = evaluatePlugin;
            this._audioPlayer = audioPlayer;
            this._audioRecorder = audioRecorder;
            this._encryptionFacade = encryptionFacade;
            this._fileAccess = fileAccess;
            this._pathProvider = pathProvider;
            this._dataSigner = dataSigner;
        }

        /// <summary>
        /// Both temp names are fixed and sit in the media path's directory, so successive
        /// recordings in one directory reuse the same temp path.
        /// </summary>
        private string GetTempFileForRecording()
        {
            return Path.Combine(this._pathProvider.GetDirectoryName(this._mediaPath), "captureRec." + this.FileExtension);
        }

        private string GetTempFileForPlaying()
        {
            return Path.Combine(this._pathProvider.GetDirectoryName(this._mediaPath), "capturePlay." + this.FileExtension);
        }

        /// <summary>
        /// Picks the stop callback by mode: GlobalRecordingStopped for global recordings,
        /// RecordingStopped for question recordings. The temp path is derived from _mediaPath, so
        /// callers must set that field first. A failure while starting is logged and not rethrown.
        /// </summary>
        private void StartRecording(int maxDuration, bool globalRecording)
        {
            this._log.WithCustomProperty("MaxDurationInSeconds", maxDuration).Debug("start recording");

            Action callback;
            if (globalRecording)
            {
                callback = this.GlobalRecordingStopped;
            }
            else
            {
                callback = this.RecordingStopped;
            }

            try
            {
                this._tempPathFileForRecording = this.GetTempFileForRecording();
                this._audioRecorder.Start(this._tempPathFileForRecording, maxDuration, callback);
            }
            catch (Exception ex)
            {
                this._log.Error(ex, "Error starting recording");
            }
        }

        public void StartRecording(string mediaPath, int maxDuration, string encryptionKey)
        {
            // The active recording is stopped. SaveGlobalRecording then keeps it as the next
            // numbered global piece if a global path is set and not refused; otherwise it drops
            // the temp capture.
            if (this.IsRecording)
            {
                this.StopAudioRecording();
                this.SaveGlobalRecording();
            }

            this._mediaPath = mediaPath;
            this._encryptionKey = encryptionKey;
            this.StartRecording(maxDuration, false);
        }

        private void StopAudioRecording()
        {
            this._log.Debug("stop recording");
            this._audioRecorder.StopRecording();
        }

        public void StopRecording()
        {
            // Runs the question-recording completion directly after stopping: save the file,
            // notify the page, and possibly resume the global recording.
            this.StopAudioRecording();
            this.RecordingStopped();
        }

        public void StartGlobalRecording(string mediaPath, string encryptionKey)
        {
            if (this.IsRecording)
            {
                // This runs before the refusal check, so even a refused call still ends and
                // handles whatever was recording.
                this.StopGlobalRecording();
            }

            // check if everyone refused to start the global recording.
            if (this._globalRecordingRefused > 0)
            {
                return;
            }

            // The global fields persist across question recordings so RecordingStopped can resume
            // later. The working fields drive this capture.
            this._globalMediaPath = mediaPath;
            this._globalEncryptionKey = encryptionKey;
            this._mediaPath = mediaPath;
            this._encryptionKey = encryptionKey;

            this.StartRecording(MaxGlobalRecordingTime, true);
        }

        private void SaveGlobalRecording()
        {
            if (!string.IsNullOrEmpty(this._globalMediaPath) && this._globalRecordingRefused == 0)
            {
                // Picks the first free numbered name. For example, with base /d/a and /d/a-1.mpeg4
                // already present, counter 2 is free, so the piece is saved as /d/a-2.mpeg4.
                int counter = 1;
                while (true)
                {
                    this._mediaPath = string.Format(CultureInfo.InvariantCulture, "{0}-{1}.{2}", this._globalMediaPath, counter, this.FileExtension);
                    if (!this._fileAccess.FileExists(this._mediaPath))
                    {
                        break;
                    }

                    counter++;
                }

                this.SaveRecordedFile();
            }
            else
            {
                // If the global path is empty or refused, the capture is thrown away and the
                // global path is cleared.
                this._globalMediaPath = null;
                this.DeleteTemp();
            }
        }

        public void StopGlobalRecording()
        {
            if (this.IsRecording)
            {
                this.StopAudioRecording();
                this.GlobalRecordingStopped();
            }

            // Also runs when nothing was recording, so a leftover temp capture is removed in that
            // case too.
            this.DeleteTemp();
        }

        public bool IsRecording
        {
            get
            {
                return this._audioRecorder.IsRecording;
            }
        }

        public bool IsPlaying
        {
            get
            {
                return this._audioPlayer.IsPlaying;
            }
        }

        public void StopAndDeleteGlobalRecording()
        {
            // Only changes the refusal count and deletes nothing itself. The effect shows on the
            // next start, resume or save of a global recording.
            this._globalRecordingRefused++;
        }

        public void RestartGlobalRecording()
        {
            this._globalRecordingRefused--;
        }

        public void ResetRefuseGlobalRecording()
        {
            this._globalRecordingRefused = 0;
        }

        public void StartPlayback(string mediaPath, string encryptionKey)
        {
            // Decrypts the stored file into the playback temp file and plays it; the player is
            // given PlaybackStopped to call when done. Failures while opening, decrypting or
            // starting are logged and not rethrown.
            this._log.Debug("start playback");

            Action callback = this.PlaybackStopped;

            try
            {
                this._mediaPath = mediaPath;
                this._tempPathFileForPlaying = this.GetTempFileForPlaying();
                this._encryptionKey = encryptionKey;
                // Both streams are disposed before Play, so the decrypted temp file is fully
                // written when playback starts.
                using (var inputStream = this._fileAccess.OpenRead(this._mediaPath))
                {
                    using (var outputStream = this._fileAccess.Create(this._tempPathFileForPlaying))
                    {
                        this._encryptionFacade.Decrypt(this._encryptionKey, inputStream, outputStream);
                    }
                }

                this._audioPlayer.Play(this._tempPathFileForPlaying, callback);
            }
            catch (Exception ex)
            {
                this._log.Error(ex, "Error starting playback");
            }
        }

        public void StopPlayback()
        {
            this._log.Debug("stop playback");
            this._audioPlayer.StopPlaying();
            // The completion runs directly here: the temp file is deleted and the page is told
            // playback ended.
            this.PlaybackStopped();
        }

        private void GlobalRecordingStopped()
        {
            this.SaveGlobalRecording();
            // Clearing the global path after saving means RecordingStopped will not resume this
            // recording later.
            this._globalMediaPath = null;
        }

        private void RecordingStopped()
        {
            // The file is saved before the page is notified with _mediaPath. Only after that are
            // the working fields switched back to the global values to resume background
            // recording.
            this.SaveRecordedFile();
            this.NotifyRecordingComplete();

            if (!string.IsNullOrEmpty(this._globalMediaPath) && this._globalRecordingRefused == 0)
            {
                this._mediaPath = this._globalMediaPath;
                this._encryptionKey = this._globalEncryptionKey;
                this.StartRecording(MaxGlobalRecordingTime, true);
            }
        }

        private void SaveRecordedFile()
        {
            // The temp recording is read twice: first to sign its unencrypted bytes, then to
            // encrypt it. The .hmac512 file holds the interviewer id as UTF-16 bytes followed
            // directly by the signature bytes, with no separator or length prefix.
            using (var recordingInputStream = this._fileAccess.OpenRead(this._tempPathFileForRecording))
            {
                using (var hmacOutputStream = this._fileAccess.Create(this._mediaPath + ".hmac512"))
                {
                    // save interviewerData in stream
                    byte[] interviewerIdAsByteArray = Encoding.Unicode.GetBytes(CurrentUser.Current.InterviewerId);
                    hmacOutputStream.Write(interviewerIdAsByteArray, 0, interviewerIdAsByteArray.Length);

                    // sign and save the key in the stream
                    byte[] signingKey = this._dataSigner.Sign(CurrentUser.Current.SigningKey, recordingInputStream);
                    hmacOutputStream.Write(signingKey, 0, signingKey.Length);
                }
            }

            // A new stream starts from the beginning of the temp file for encryption. The
            // encrypted audio goes to _mediaPath itself, and the temp file is deleted last.
            using (var recordingInputStream = this._fileAccess.OpenRead(this._tempPathFileForRecording))
            {
                using (var encryptOutputStream = this._fileAccess.Create(this._mediaPath))
                {
                    this._encryptionFacade.Encrypt(this._encryptionKey, recordingInputStream, encryptOutputStream);
                }
            }
            this.DeleteTemp();
        }

        public void ClearAudio(string mediaPath)
        {
            this._log.Debug("clear Audio");
            // A null or empty path deletes nothing, but it still becomes the current _mediaPath.
            this._mediaPath = mediaPath;

            if (!string.IsNullOrEmpty(this._mediaPath))
            {
                this._fileAccess.DeleteFile(this._mediaPath + ".hmac512");
                this._fileAccess.DeleteFile(this._mediaPath);
            }
        }

        private void NotifyRecordingComplete()
        {
            // The path is wrapped in single quotes as a script string. For example, /d/q1.mpeg4
            // produces AudioRecorder.captureCompleted('/d/q1.mpeg4').
            this.InvokeCallback("AudioRecorder.captureCompleted", string.Format(CultureInfo.InvariantCulture, "'{0}'", this._mediaPath));
        }

        private void PlaybackStopped()
        {
            this._fileAccess.DeleteFile(this._tempPathFileForPlaying);
            // Passes the literal script value null as the only argument.
            this.InvokeCallback("AudioRecorder.playbackCompleted", "null");
        }

        private void InvokeCallback(string methodName, string parameters)
        {
            string script = string.Format(CultureInfo.InvariantCulture, "NFIELD.CLIENT.{0}({1});", methodName, parameters);
            this._evaluatePlugin.ExecuteScript(script);
        }

        /// <summary>
        /// Used in both temp file names and in the numbered global piece names.
        /// </summary>
        public string FileExtension
        {
            get { return "mpeg4"; }
        }

        private void DeleteTemp()
        {
            // The null reset means a second call with nothing pending does nothing.
            if (!string.IsNullOrEmpty(this._tempPathFileForRecording))
            {
                this._fileAccess.DeleteFile(this._tempPathFileForRecording);
                this._tempPathFileForRecording = null;
            }
        }
    }
}
