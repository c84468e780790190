/*
 * Plays one audio file at a time through an Android MediaPlayer, and a non-null player field is
 * what counts as playing. Play creates, prepares and starts the player and stores a callback.
 * Playback ends in one of three ways: the caller invokes StopPlaying or Release, or the player
 * raises its completion event. Each of these paths releases the native player and clears the
 * field, so Play can be called again afterwards. IsPlaying only reports whether that field is set.
 */
namespace Nfield.Capi.Client.Media
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Security;
    using Android.Media;
    using Nfield.Capi.Client.Core.Media;
    using TordeRia;
    using TordeRia.DependencyInjection;

    [Binding(typeof(IAudioPlayer), Behavior = BindingBehavior.Singleton)]
    public class AudioPlayer : DisposableObject, IAudioPlayer
    {
        private MediaPlayer _mediaPlayer;
        private Action _playbackStopped;

        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "The string is not exposed to the end user or an external developer using the code library.")]
        [SecurityCritical]
        public void Play(string filePath, Action playbackStopped)
        {
            // Only one playback runs at a time, so a second Play before the first has ended throws
            // rather than replacing the live player.
            if (_mediaPlayer != null)
            {
                throw new InvalidOperationException("Media player is already started");
            }
            _mediaPlayer = new MediaPlayer();
            _playbackStopped = playbackStopped;

            try
            {
                // The handler is attached before Start so that even a very short clip reaches
                // PlaybackCompleted when it finishes.
                _mediaPlayer.Completion += PlaybackCompleted;
                _mediaPlayer.SetDataSource(filePath);
                _mediaPlayer.Prepare();
                _mediaPlayer.Start();
            }
            catch (Exception)
            {
                // Any failure during setup releases the half-built player and clears the field, so
                // IsPlaying stays false and a retry is allowed; the exception then goes on to the
                // caller.
                _mediaPlayer.Release();
                _mediaPlayer = null;
                throw;
            }
        }

        [SecurityCritical]
        public void StopPlaying()
        {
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
                // The finally block releases and clears the player even if Stop throws.
                _mediaPlayer.Release();
                _mediaPlayer = null;
            }
        }

        public bool IsPlaying
        {
            [SecurityCritical]
            get
            {
                return _mediaPlayer != null;
            }
        }
        private void PlaybackCompleted(object sender, EventArgs e)
        {
            // The player is released whether or not a callback was given.
            if (_playbackStopped != null)
            {
                _playbackStopped.Invoke();
            }

            // The callback runs before the field is cleared, so IsPlaying still reports true while
            // it runs.
            _mediaPlayer.Release();
            _mediaPlayer = null;
        }

        [SecurityCritical]
        public void Release()
        {
            if (_mediaPlayer != null)
            {
                _mediaPlayer.Stop();
                _mediaPlayer.Release();
                _mediaPlayer = null;
            }
        }

        [SecurityCritical]
        protected override void OnDispose()
        {
            _mediaPlayer?.Dispose();
        }
    }
}
