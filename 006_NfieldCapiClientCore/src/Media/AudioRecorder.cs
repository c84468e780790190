using System;
using Android.Media;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Core.Media
{
    [Binding(typeof(IAudioRecorder), Behavior = BindingBehavior.Singleton)]
    public class AudioRecorder : DisposableObject, IAudioRecorder
    {
        private MediaRecorder _mediaRecorder;
        private Action _recordingStopped;
        private readonly ILogger _log;

        public AudioRecorder(ILogger log)
        {
            Ensure.ArgumentNotNull(log, "log");
            _log = log.ForContext(GetType());
        }

        public void Start(string filePath, int maxDuration, Action recordingStopped)
        {
            // Only one recording at a time; StopRecording or Release must come first.
            if (_mediaRecorder != null)
            {
                throw new InvalidOperationException("Media recorder is already started");
            }

            _mediaRecorder = new MediaRecorder();
            _recordingStopped = recordingStopped;

            try
            {
                // The Info handler must be attached before Start so the max-duration event is
                // caught.
                _mediaRecorder.Info += OnInfo;
                _mediaRecorder.SetAudioSource(AudioSource.Mic);
                _mediaRecorder.SetOutputFormat(OutputFormat.Mpeg4);
                _mediaRecorder.SetAudioEncoder(AudioEncoder.Default);
                _mediaRecorder.SetOutputFile(filePath);
                // maxDuration is in seconds; the millisecond value is capped at int.MaxValue, e.g.
                // 60 gives 60000.
                _mediaRecorder.SetMaxDuration((int) Math.Min(int.MaxValue, maxDuration * 1000.0));
                _mediaRecorder.Prepare();
                _mediaRecorder.Start();
            }
            catch (Exception e)
            {
                Unused.Parameter(e);
                // On any setup failure the native recorder is released and cleared so Start can be
                // called again.
                _mediaRecorder.Release();
                _mediaRecorder = null;
                throw;
            }
        }

        public void StopRecording() 
        {
            if (_mediaRecorder == null)
            {
                return;
            }

            try 
            {
                _mediaRecorder.Stop();
            } 
            finally 
            {
                _mediaRecorder.Release();
                _mediaRecorder = null;
            }
        }

        public bool IsRecording => _mediaRecorder != null;

        void OnInfo(object sender, MediaRecorder.InfoEventArgs args)
        {
            // The recorder is stopped and released before the callback runs, so IsRecording is
            // already false inside it.
            if (args.What == MediaRecorderInfo.MaxDurationReached)
            {
              _log.Debug("Maximum duration reached");
              StopRecording();
              if (_recordingStopped != null)
              {
                _recordingStopped();
              }
            }
        }

        public void Release()
        {
            if (_mediaRecorder == null)
            {
                return;
            }

            // Release runs even if Stop throws, so the native recorder is always freed.
            try
            {
                _mediaRecorder.Stop();
            }
            finally
            {
                _mediaRecorder.Release();
                _mediaRecorder = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _mediaRecorder != null) 
            {
                _mediaRecorder.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
