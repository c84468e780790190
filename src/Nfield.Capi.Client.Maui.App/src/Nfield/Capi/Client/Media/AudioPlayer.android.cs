using Android.Media;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Media;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Media
{
    /// <summary>
    ///   IAudioPlayer implementation on Android
    /// </summary>
    [Binding(typeof(IAudioPlayer), Behavior = BindingBehavior.Singleton)]
    public class AudioPlayer : DisposableObject, IAudioPlayer
    {
        /// <summary>
        /// A non-null player means playback is in progress, so this field is both the native handle
        /// and the IsPlaying state.
        /// </summary>
        private MediaPlayer _mediaPlayer;
        private Action _playbackStopped;

        /// <summary>
        /// Plays an audio file from the given path and executes the action when the playing ends.
        /// </summary>
        /// <param name="filePath">Path of the audio file.</param>
        /// <param name="playbackStopped">The callback that will be executed when playing is ended.</param>
        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "The string is not exposed to the end user or an external developer using the code library.")]
        [System.Security.SecurityCritical]
        public void Play(string filePath, Action playbackStopped)
        {
            // Only one playback at a time; a second call before stop or completion throws instead
            // of leaking the first player.
            if (_mediaPlayer != null)
            {
                throw new InvalidOperationException("Media player is already started");
            }

            _mediaPlayer = new MediaPlayer();
            _playbackStopped = playbackStopped;
            // If any setup step fails, the new player is released and the field is cleared so
            // IsPlaying stays false and Play can be retried.
            try
            {
                _mediaPlayer.Completion += PlaybackCompleted;
                _mediaPlayer.SetDataSource(filePath);
                _mediaPlayer.Prepare();
                _mediaPlayer.Start();
            }
            catch (Exception)
            {
                _mediaPlayer.Release();
                _mediaPlayer = null;
                throw;
            }
        }

        /// <summary>
        /// Stops playing.
        /// </summary>
        [System.Security.SecurityCritical]
        public void StopPlaying()
        {
            // Calling stop when nothing is playing is a no-op, so it is fine to call it more than
            // once.
            if (_mediaPlayer == null)
            {
                return;
            }

            try
            {
                _mediaPlayer.Stop();
            }
            finally
            {
                // Release runs even if Stop throws, so the native player is never left allocated
                // after a stop request.
                _mediaPlayer.Release();
                _mediaPlayer = null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether is the device currently playing an audio file.
        /// </summary>
        public bool IsPlaying
        {
            [System.Security.SecurityCritical]
            get { return _mediaPlayer != null; }
        }

        /// <summary>
        /// Handler of the MediaPlayer.Completition event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments. Not used.</param>
        private void PlaybackCompleted(object sender, EventArgs e)
        {
            // The player is released whether or not a callback was given.
            if (_playbackStopped != null)
            {
                _playbackStopped();
            }

            // The callback runs before the release, so IsPlaying still reads true inside the
            // callback.
            _mediaPlayer.Release();
            _mediaPlayer = null;
        }

        /// <summary>
        /// Releases native resources.
        /// </summary>
        [System.Security.SecurityCritical]
        public void Release()
        {
            if (_mediaPlayer != null)
            {
                _mediaPlayer.Stop();
                _mediaPlayer.Release();
                _mediaPlayer = null;
            }
        }

        /// <inheritdoc />
        [System.Security.SecurityCritical]
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposing)
            {
                return;
            }

            _mediaPlayer?.Dispose();
        }
    }
}
