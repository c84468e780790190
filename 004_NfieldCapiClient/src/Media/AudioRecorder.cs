/*
 * Records microphone audio to an MPEG-4 file through an Android MediaRecorder, one recording at a
 * time, and a non-null recorder field means a recording is in progress. Start configures and
 * starts the recorder and stores a callback. Recording ends through StopRecording, through
 * Release, or when the recorder reports that its maximum duration is reached, which OnInfo turns
 * into StopRecording followed by the callback. Error and info events are kept in fields and
 * logged. StopRecording uses them to decide whether a failing Stop is logged as information or as
 * an error with device details.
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
    using Serilog;

    [Binding(typeof(IAudioRecorder), Behavior = BindingBehavior.Singleton)]
    public class AudioRecorder : DisposableObject, IAudioRecorder
    {
        private MediaRecorder _mediaRecorder;
        private Action _recordingStopped;
        private MediaRecorderError? _error;
        private MediaRecorderInfo? _info;
        private readonly ILogger _log;

        public AudioRecorder(ILogger log)
        {
            Ensure.ArgumentNotNull(log, nameof(log));
            // The logger is scoped to this type and is used for the max-duration message in
            // OnInfo.
            _log = log.ForContext(GetType());
        }

        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "The string is not exposed to the end user or an external developer using the code library.")]
        [SecurityCritical]
        public void Start(string filePath, int maxDuration, Action recordingStopped)
        {
            // A second Start while a recording is live throws instead of replacing the recorder.
            if (_mediaRecorder != null)
            {
                throw new InvalidOperationException("Media recorder is already started");
            }
            _mediaRecorder = new MediaRecorder();

            // These handlers keep the last error and info codes, which StopRecording checks later.
            _mediaRecorder.Error +=  _mediaRecorder_Error;
            _mediaRecorder.Info += _mediaRecorder_Info;

            _recordingStopped = recordingStopped;

            try
            {
                // OnInfo watches for the max-duration event so the recording can end by itself.
                _mediaRecorder.Info += OnInfo;
                // The calls follow the order MediaRecorder requires: audio source, then output
                // format, then encoder and output file, then Prepare and Start. Reordering them
                // makes the platform throw.
                _mediaRecorder.SetAudioSource(AudioSource.Mic);
                _mediaRecorder.SetOutputFormat(OutputFormat.Mpeg4);
                _mediaRecorder.SetAudioEncoder(AudioEncoder.Default);
                _mediaRecorder.SetOutputFile(filePath);
                // maxDuration is in seconds and is converted to milliseconds in double arithmetic,
                // so the product cannot overflow before the clamp. For example, 90 gives 90000,
                // while 3,000,000 seconds (3e9 ms) is clamped to Int32.MaxValue.
                _mediaRecorder.SetMaxDuration((int)Math.Min(Int32.MaxValue, maxDuration * 1000.0));
                _mediaRecorder.Prepare();
                _mediaRecorder.Start();
            }
            catch (Exception e)
            {
                Unused.Parameter(e);
                // A setup failure releases the partly configured recorder and clears the field so
                // a retry is possible, then rethrows.
                _mediaRecorder.Release();
                _mediaRecorder = null;
                throw;
            }
        }

        private void _mediaRecorder_Info(object sender, MediaRecorder.InfoEventArgs e)
        {
            // Any info event counts, not only max duration, so a later Stop failure is then logged
            // at error level.
            _info = e.What;
            Log.Information("Media recorder info: {what}, extra: {extra}", e.What, e.Extra);
        }

        #pragma warning disable S101 // Types should be named in PascalCase
        private void _mediaRecorder_Error(object sender, MediaRecorder.ErrorEventArgs e)
        {
            _error = (MediaRecorderError)e.What;    
            Log.Error(@"Media recorded reported an error. Extra: {extra} Error: {what}
                         Device product name: {name}.
                         Device type: {type}.",
                            e.Extra, e.What, _mediaRecorder.PreferredDevice?.ProductName, _mediaRecorder.PreferredDevice?.Type);
        }
        #pragma warning restore S101 // Types should be named in PascalCase

        [SecurityCritical]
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
            catch (Java.Lang.RuntimeException e)
            {
                // If no error or info event came earlier and there is no inner exception, the
                // failure is treated as routine and logged as information. The return still runs
                // the finally block.
                if (_error == null && _info == null && e.InnerException == null)
                {
                     Log.Information("Stop recording failed. {message}", e.Message);
                    return;
                }
                
                #pragma warning disable S101 // Types should be named in PascalCase
                // Otherwise the failure is logged as an error with the stored error code and the
                // active, preferred and routed device details, read before the finally block
                // releases the recorder.
                Log.Error(@" Stop recording failed, ""{message}"". A previous error happened, ""{value}"".
                                 Active device product name:{activeProductName}
                                 Active device type:{activeType}
                                 Is client silenced:{isClientSilenced}
                                 Preferred device product name: {preferredProductName}.
                                 Preferred device type: {preferredType}.
                                 Routed device product name: {routedProductName}.
                                 Routed device type: {routedType}.",
                                    e.Message,
                                    _error,
                                    _mediaRecorder.ActiveRecordingConfiguration?.AudioDevice?.ProductName,
                                    _mediaRecorder.ActiveRecordingConfiguration?.AudioDevice?.Type,
                                    _mediaRecorder.ActiveRecordingConfiguration?.IsClientSilenced,
                                   _mediaRecorder.PreferredDevice?.ProductName, _mediaRecorder.PreferredDevice?.Type,
                                   _mediaRecorder.RoutedDevice?.ProductName, _mediaRecorder.RoutedDevice?.Type);
                #pragma warning restore S101 // Types should be named in PascalCase
            }
            finally
            {
                // Release and clearing run on every path, including the early return, so
                // IsRecording becomes false and Start can run again.
                _mediaRecorder.Release();
                _mediaRecorder = null;
            }
        }

        public bool IsRecording
        {
            [SecurityCritical]
            get
            {
                return _mediaRecorder != null;
            }
        }

        private void OnInfo(object sender, MediaRecorder.InfoEventArgs args)
        {
            if (args.What == MediaRecorderInfo.MaxDurationReached)
            {
                _log.Debug("Maximum duration reached");
                // StopRecording releases and clears the recorder before the callback runs, so the
                // callback sees IsRecording as false.
                StopRecording();
                _recordingStopped?.Invoke();
            }
        }

        [SecurityCritical]
        public void Release()
        {
            if (_mediaRecorder != null)
            {
                try
                {
                    // Unlike StopRecording, this lets a failing Stop reach the caller, but the
                    // finally block still releases and clears the recorder.
                    _mediaRecorder.Stop();
                }
                finally
                {
                    _mediaRecorder.Release();
                    _mediaRecorder = null;
                }
            }
        }

        [SecurityCritical]
        protected override void OnDispose()
        {
            _mediaRecorder?.Dispose();
        }
    }
}
