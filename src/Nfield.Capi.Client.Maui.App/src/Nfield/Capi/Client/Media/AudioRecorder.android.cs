/*
 * Records microphone audio to an AAC file in an MPEG-4 container through Android's MediaRecorder,
 * one recording at a time. Start builds and starts a recorder and keeps it in a field whose null
 * state means idle; StopRecording and Release stop and release it, and an Info handler does the
 * same when the maximum duration is reached and then runs the caller's callback. The Error and
 * Info handlers remember the last codes, which StopRecording uses to choose between a short
 * information log and a detailed error log.
 */
using Android.App;
using Android.Media;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Media;
using Serilog;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Media
{
    /// <summary>
    /// The audio recorder implementation.
    /// </summary>
    [Binding(typeof(IAudioRecorder), Behavior = BindingBehavior.Singleton)]
    public class AudioRecorder : DisposableObject, IAudioRecorder
    {
        /// <summary>
        /// Non-null while a recorder is held; IsRecording reports this.
        /// </summary>
        private MediaRecorder _mediaRecorder;
        private Action _recordingStopped;
        /// <summary>
        /// Last error and info codes from the recorder events; a set value makes a failing Stop log
        /// at error level with device details.
        /// </summary>
        private MediaRecorderError? _error;
        private MediaRecorderInfo? _info;
        private readonly ILogger _log;

        /// <summary>
        /// Initialized a new instance of the <see cref="AudioRecorder"/> class.
        /// </summary>
        public AudioRecorder(ILogger log)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            // Log entries from this logger carry this class's type as source context.
            _log = log.ForContext(GetType());
        }

        /// <inheritdoc />
        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "The string is not exposed to the end user or an external developer using the code library.")]
        [System.Security.SecurityCritical]
        public void Start(string filePath, int maxDuration, Action recordingStopped)
        {
            // A second Start before the first recording is stopped is refused rather than
            // replacing the active recorder.
            if (_mediaRecorder != null)
            {
                throw new InvalidOperationException("Media recorder is already started");
            }

            _mediaRecorder = new MediaRecorder(Android.App.Application.Context);
            _mediaRecorder.Error += _mediaRecorder_Error;
            _mediaRecorder.Info += _mediaRecorder_Info;

            _recordingStopped = recordingStopped;

            try
            {
                // A second Info handler, besides the one that records the code, stops the
                // recording when the maximum duration is reached.
                _mediaRecorder.Info += OnInfo;
                // MediaRecorder needs this order: source, then output format, then encoder and
                // output file, all before Prepare and Start.
                _mediaRecorder.SetAudioSource(AudioSource.Mic);
                _mediaRecorder.SetOutputFormat(OutputFormat.Mpeg4);
                _mediaRecorder.SetAudioEncoder(AudioEncoder.Aac);
                _mediaRecorder.SetOutputFile(filePath);
                // maxDuration is in seconds and the product is taken in double so it cannot
                // overflow int: 90 gives 90000 ms, while 3,000,000 gives 3e9 and is clamped to
                // 2147483647.
                _mediaRecorder.SetMaxDuration((int)Math.Min((double)int.MaxValue, maxDuration * 1000d));

                _mediaRecorder.Prepare();
                _mediaRecorder.Start();
            }
            catch (Exception ex)
            {
                Unused.Parameter(ex);
                // On failure the recorder is released and the field cleared, so IsRecording is
                // false and Start can be called again.
                _mediaRecorder.Release();
                _mediaRecorder = null;
                throw;
            }
        }

        private void _mediaRecorder_Info(object sender, MediaRecorder.InfoEventArgs e)
        {
            _info = e.What;
            Log.Information("Media recorder info: {what}, extra: {extra}", e.What, e.Extra);
        }

        private void _mediaRecorder_Error(object sender, MediaRecorder.ErrorEventArgs e)
        {
            _error = e.What;
            Log.Error(@"Media recorded reported an error. Extra: {extra} Error: {what}
                         Device product name: {name}.
                         Device type: {type}.", e.Extra, e.What, _mediaRecorder.PreferredDevice?.ProductName, _mediaRecorder.PreferredDevice?.Type);
        }

        /// <inheritdoc />
        [System.Security.SecurityCritical]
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
            catch (Java.Lang.RuntimeException ex)
            {
                // A Stop failure with no earlier error or info event and no inner exception is
                // logged as information only; otherwise the error code and the active, preferred
                // and routed devices are logged.
                if(_error == null && _info == null && ex.InnerException == null)
                {
                    Log.Information("Stop recording failed. {message}", ex.Message);
                }
                else
                {
                    Log.Error(@" Stop recording failed, ""{message}"". A previous error happened, ""{value}"".
                                 Active device product name:{activeProductName}
                                 Active device type:{activeType}
                                 Is client silenced:{isClientSilenced}
                                 Preferred device product name: {preferredProductName}.
                                 Preferred device type: {preferredType}.
                                 Routed device product name: {routedProductName}.
                                 Routed device type: {routedType}.",
                     ex.Message, _error, _mediaRecorder.ActiveRecordingConfiguration?.AudioDevice?.ProductName,
                     _mediaRecorder.ActiveRecordingConfiguration?.AudioDevice?.Type,
                     _mediaRecorder.PreferredDevice?.ProductName,
                     _mediaRecorder.PreferredDevice?.Type,
                     _mediaRecorder.RoutedDevice?.ProductName,
                     _mediaRecorder.RoutedDevice?.Type);
                }
            }
            finally
            {
                // The recorder is released and cleared even when Stop threw, so the caught
                // exception never leaves the recorder held.
                _mediaRecorder.Release();
                _mediaRecorder = null;
            }
        }

        /// <inheritdoc />
        public bool IsRecording
        {
            [System.Security.SecurityCritical]
            get { return _mediaRecorder != null; }
        }

        /// <summary>
        /// Handler of the MediaRecorder.Info event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Event arguments containing information.</param>
        private void OnInfo(object sender, MediaRecorder.InfoEventArgs args)
        {
            if (args.What == MediaRecorderInfo.MaxDurationReached)
            {
                _log.Debug("Maximum duration reached");
                // Stopping before the callback means the callback sees IsRecording as false.
                StopRecording();
                _recordingStopped?.Invoke();
            }
        }

        /// <inheritdoc />
        [System.Security.SecurityCritical]
        public void Release()
        {
            // Unlike StopRecording, this lets an exception from Stop propagate, though the
            // recorder is still released.
            if (_mediaRecorder != null)
            {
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

            // Disposes a recorder still held at disposal; one already released has been set to
            // null.
            _mediaRecorder?.Dispose();
        }
    }
}
