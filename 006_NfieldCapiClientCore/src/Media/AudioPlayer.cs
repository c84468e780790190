using System;
using Android.Media;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Media
{
    [Binding(typeof(IAudioPlayer), Behavior = BindingBehavior.Singleton)]
    public class AudioPlayer : DisposableObject, IAudioPlayer
    {
        private MediaPlayer _mediaPlayer;
        private Action _playbackStopped;

        public void Play(string filePath, Action playbackStopped)
        {
            // Only one playback at a time; call StopPlaying or Release first.
            if (_mediaPlayer != null)
            {
                throw new InvalidOperationException("Media player is already started");                
            }
            
            _mediaPlayer = new MediaPlayer();
            _playbackStopped = playbackStopped;

            try
            {
                _mediaPlayer.Completion += PlaybackCompleted;
                _mediaPlayer.SetDataSource(filePath);
                _mediaPlayer.Prepare();
                _mediaPlayer.Start();
            }
            catch (Exception)
            {
                // A failed prepare or start releases the native player and clears the field so
                // Play can be retried.
                _mediaPlayer.Release();
                _mediaPlayer = null;
                throw;
            }
        }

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
                _mediaPlayer.Release();
                _mediaPlayer = null;
            }
        }

        public bool IsPlaying => _mediaPlayer != null;

        void PlaybackCompleted(object sender, EventArgs e)
        {
            // The finished player is released whether or not a callback was given.
            if(_playbackStopped != null)
            {
                _playbackStopped();
            }

            _mediaPlayer.Release();
            _mediaPlayer = null;
        }

        public void Release()
        {
            if (_mediaPlayer == null)
            {
                return;
            }

            // Release calls Stop without a try, so if Stop throws the native player is not
            // released.
            _mediaPlayer.Stop();
            _mediaPlayer.Release();
            _mediaPlayer = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _mediaPlayer != null) {
                _mediaPlayer.Dispose();
            }

            base.Dispose(disposing);
        }

    }
}
