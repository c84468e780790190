// Stand-in for Android.Media: a media player and a media recorder that keep Android's state
// machines (a call in the wrong state throws IllegalStateException). This device has no codecs or
// microphone: the player takes a file's length from its WAV or MP4 header (0 when it can't) and
// reports completion once that time has played; the recorder writes an empty file at its output
// path and stops by itself with MaxDurationReached when a maximum duration was set; the metadata
// retriever reads the same headers.
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Media
{
    public enum AudioSource { Default = 0, Mic = 1, Camcorder = 5, VoiceRecognition = 6 }
    public enum VideoSource { Default = 0, Camera = 1, Surface = 2 }
    public enum OutputFormat { Default = 0, ThreeGpp = 1, Mpeg4 = 2 }
    public enum AudioEncoder { Default = 0, AmrNb = 1, Aac = 3 }
    public enum VideoEncoder { Default = 0, H263 = 1, H264 = 2 }
    public enum MediaRecorderError { Unknown = 1, ServerDied = 100 }
    public enum MediaRecorderInfo { Unknown = 1, MaxDurationReached = 800, MaxFilesizeReached = 801 }
    public enum AudioDeviceType { Unknown = 0, BuiltinMic = 15 }

    public enum MetadataKey { Duration = 9, MimeType = 12 }

    /// <summary>Reads a media file's metadata (its length and type) from the file's header.</summary>
    public class MediaMetadataRetriever : Java.Lang.Object
    {
        private string _path;

        public void SetDataSource(string path)
        {
            if (!File.Exists(path))
            {
                throw new Java.Lang.IllegalArgumentException("setDataSource failed: " + path);
            }
            _path = path;
        }

        /// <summary>The value as text, or null when the file does not state it.</summary>
        public string ExtractMetadata(MetadataKey keyCode)
        {
            if (_path == null)
            {
                throw new Java.Lang.IllegalStateException("setDataSource has not been called");
            }
            return keyCode switch
            {
                MetadataKey.Duration => MediaLength.Milliseconds(_path) is var ms && ms > 0 ? ms.ToString(System.Globalization.CultureInfo.InvariantCulture) : null,
                _ => null,
            };
        }

        public void Release() => _path = null;
    }

    public class AudioDeviceInfo : Java.Lang.Object
    {
        internal AudioDeviceInfo(string productName, AudioDeviceType type)
        {
            ProductName = productName;
            Type = type;
        }

        public string ProductName { get; }
        public AudioDeviceType Type { get; }
    }

    public class AudioRecordingConfiguration : Java.Lang.Object
    {
        internal AudioRecordingConfiguration(AudioDeviceInfo device) => AudioDevice = device;

        public AudioDeviceInfo AudioDevice { get; }
    }

    public class MediaPlayer : Java.Lang.Object
    {
        private enum PlayerState { Idle, Initialized, Preparing, Prepared, Started, Paused, Stopped, PlaybackCompleted, End }

        private readonly object _sync = new object();
        private PlayerState _state = PlayerState.Idle;
        private string _source;
        private int _position;
        private DateTime _startedAt;
        private CancellationTokenSource _playing;

        public event EventHandler Completion;
        public event EventHandler Prepared;

        public interface IOnCompletionListener
        {
            void OnCompletion(MediaPlayer mp);
        }

        public interface IOnPreparedListener
        {
            void OnPrepared(MediaPlayer mp);
        }

        public bool IsPlaying => _state == PlayerState.Started;

        /// <summary>Length in milliseconds.</summary>
        public int Duration { get; private set; }

        public int CurrentPosition
        {
            get
            {
                lock (_sync)
                {
                    return _state == PlayerState.Started
                        ? Math.Min(Duration, _position + (int)(DateTime.UtcNow - _startedAt).TotalMilliseconds)
                        : _position;
                }
            }
        }

        public void SetDataSource(string path)
        {
            Require(nameof(SetDataSource), PlayerState.Idle);
            var isLocal = !path.Contains("://", StringComparison.Ordinal) || path.StartsWith("file://", StringComparison.Ordinal);
            var localPath = path.StartsWith("file://", StringComparison.Ordinal) ? new Uri(path).LocalPath : path;
            if (isLocal && !File.Exists(localPath))
            {
                throw new Java.IO.IOException("setDataSource failed: " + path);
            }
            _source = isLocal ? localPath : null;
            _state = PlayerState.Initialized;
        }

        public void Prepare()
        {
            Require(nameof(Prepare), PlayerState.Initialized, PlayerState.Stopped);
            Duration = _source == null ? 0 : MediaLength.Milliseconds(_source);
            _position = 0;
            _state = PlayerState.Prepared;
        }

        public void PrepareAsync()
        {
            Require(nameof(PrepareAsync), PlayerState.Initialized, PlayerState.Stopped);
            _state = PlayerState.Preparing;
            Task.Run(() =>
            {
                Duration = _source == null ? 0 : MediaLength.Milliseconds(_source);
                lock (_sync)
                {
                    if (_state != PlayerState.Preparing)
                    {
                        return;
                    }
                    _position = 0;
                    _state = PlayerState.Prepared;
                }
                Prepared?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Start()
        {
            CancellationToken token;
            int remaining;
            lock (_sync)
            {
                Require(nameof(Start), PlayerState.Prepared, PlayerState.Started, PlayerState.Paused, PlayerState.PlaybackCompleted);
                if (_state == PlayerState.Started)
                {
                    return;
                }
                if (_state == PlayerState.PlaybackCompleted)
                {
                    _position = 0;
                }
                _state = PlayerState.Started;
                _startedAt = DateTime.UtcNow;
                _playing = new CancellationTokenSource();
                token = _playing.Token;
                remaining = Math.Max(0, Duration - _position);
            }

            Task.Delay(remaining, token).ContinueWith(task =>
            {
                lock (_sync)
                {
                    if (task.IsCanceled || _state != PlayerState.Started)
                    {
                        return;
                    }
                    _position = Duration;
                    _state = PlayerState.PlaybackCompleted;
                }
                Completion?.Invoke(this, EventArgs.Empty);
            }, TaskScheduler.Default);
        }

        public void Pause()
        {
            lock (_sync)
            {
                Require(nameof(Pause), PlayerState.Started, PlayerState.Paused);
                _position = CurrentPosition;
                _playing?.Cancel();
                _state = PlayerState.Paused;
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                Require(nameof(Stop), PlayerState.Prepared, PlayerState.Started, PlayerState.Paused, PlayerState.PlaybackCompleted, PlayerState.Stopped);
                _playing?.Cancel();
                _state = PlayerState.Stopped;
            }
        }

        public void Release()
        {
            lock (_sync)
            {
                _playing?.Cancel();
                _state = PlayerState.End;
            }
        }

        protected override void Dispose(bool disposing)
        {
            Release();
            base.Dispose(disposing);
        }

        private void Require(string call, params PlayerState[] allowed)
        {
            if (Array.IndexOf(allowed, _state) < 0)
            {
                throw new Java.Lang.IllegalStateException($"MediaPlayer.{call} called in state {_state}");
            }
        }
    }

    public class MediaRecorder : Java.Lang.Object
    {
        private enum RecorderState { Initial, Initialized, Configured, Prepared, Recording, Paused, Released }

        private readonly object _sync = new object();
        private RecorderState _state = RecorderState.Initial;
        private string _outputFile;
        private int _maxDuration;
        private bool _hasVideoSurface;
        private Views.Surface _surface;
        private CancellationTokenSource _recording;

        public MediaRecorder()
        {
        }

        public MediaRecorder(Context context)
        {
        }

        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<InfoEventArgs> Info;

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(MediaRecorderError what, int extra)
            {
                What = what;
                Extra = extra;
            }

            public MediaRecorderError What { get; }
            public int Extra { get; }
        }

        public class InfoEventArgs : EventArgs
        {
            public InfoEventArgs(MediaRecorderInfo what, int extra)
            {
                What = what;
                Extra = extra;
            }

            public MediaRecorderInfo What { get; }
            public int Extra { get; }
        }

        public AudioDeviceInfo PreferredDevice { get; private set; }

        public AudioDeviceInfo RoutedDevice => _state == RecorderState.Recording || _state == RecorderState.Paused
            ? new AudioDeviceInfo(OS.Build.Model, AudioDeviceType.BuiltinMic)
            : null;

        public AudioRecordingConfiguration ActiveRecordingConfiguration =>
            RoutedDevice is AudioDeviceInfo device ? new AudioRecordingConfiguration(device) : null;

        public Views.Surface Surface
        {
            get
            {
                if (!_hasVideoSurface || (_state != RecorderState.Prepared && _state != RecorderState.Recording && _state != RecorderState.Paused))
                {
                    throw new Java.Lang.IllegalStateException("MediaRecorder.getSurface called before prepare or without a surface video source");
                }
                return _surface;
            }
        }

        public void SetAudioSource(AudioSource audioSource) => SetSource(nameof(SetAudioSource));

        public void SetVideoSource(VideoSource videoSource)
        {
            SetSource(nameof(SetVideoSource));
            _hasVideoSurface = videoSource == VideoSource.Surface;
        }

        public void SetOutputFormat(OutputFormat outputFormat)
        {
            Require(nameof(SetOutputFormat), RecorderState.Initialized);
            _state = RecorderState.Configured;
        }

        public void SetOutputFile(string path)
        {
            Require(nameof(SetOutputFile), RecorderState.Configured);
            _outputFile = path;
        }

        public void SetAudioEncoder(AudioEncoder audioEncoder) => Require(nameof(SetAudioEncoder), RecorderState.Configured);
        public void SetVideoEncoder(VideoEncoder videoEncoder) => Require(nameof(SetVideoEncoder), RecorderState.Configured);
        public void SetVideoSize(int width, int height) => Require(nameof(SetVideoSize), RecorderState.Configured);
        public void SetVideoEncodingBitRate(int bitRate) => Require(nameof(SetVideoEncodingBitRate), RecorderState.Configured);
        public void SetVideoFrameRate(int rate) => Require(nameof(SetVideoFrameRate), RecorderState.Configured);
        public void SetCaptureRate(double fps) => Require(nameof(SetCaptureRate), RecorderState.Configured);
        public void SetOrientationHint(int degrees) => Require(nameof(SetOrientationHint), RecorderState.Configured);

        /// <summary>Milliseconds; 0 or less means no limit.</summary>
        public void SetMaxDuration(int maxDurationMs)
        {
            Require(nameof(SetMaxDuration), RecorderState.Configured);
            _maxDuration = maxDurationMs;
        }

        /// <summary>Opens (creates empty) the output file.</summary>
        public void Prepare()
        {
            Require(nameof(Prepare), RecorderState.Configured);
            if (_outputFile == null)
            {
                throw new Java.Lang.IllegalStateException("No output file specified");
            }
            try
            {
                File.WriteAllBytes(_outputFile, Array.Empty<byte>());
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new Java.IO.IOException(ex.Message);
            }
            if (_hasVideoSurface)
            {
                _surface = new Views.Surface();
            }
            _state = RecorderState.Prepared;
        }

        public void Start()
        {
            CancellationToken token;
            lock (_sync)
            {
                Require(nameof(Start), RecorderState.Prepared);
                _state = RecorderState.Recording;
                _recording = new CancellationTokenSource();
                token = _recording.Token;
            }
            if (_maxDuration > 0)
            {
                Task.Delay(_maxDuration, token).ContinueWith(task =>
                {
                    if (!task.IsCanceled)
                    {
                        Info?.Invoke(this, new InfoEventArgs(MediaRecorderInfo.MaxDurationReached, 0));
                    }
                }, TaskScheduler.Default);
            }
        }

        public void Pause() => Require(nameof(Pause), RecorderState.Recording, RecorderState.Paused, () => _state = RecorderState.Paused);

        public void Resume() => Require(nameof(Resume), RecorderState.Recording, RecorderState.Paused, () => _state = RecorderState.Recording);

        /// <summary>Ends the recording; the output file stays. The recorder is then back to its initial state.</summary>
        public void Stop()
        {
            lock (_sync)
            {
                Require(nameof(Stop), RecorderState.Recording, RecorderState.Paused);
                _recording?.Cancel();
                _surface?.Dispose();
                _surface = null;
                _outputFile = null;
                _state = RecorderState.Initial;
            }
        }

        public void Release()
        {
            lock (_sync)
            {
                _recording?.Cancel();
                _surface?.Dispose();
                _state = RecorderState.Released;
            }
        }

        protected override void Dispose(bool disposing)
        {
            Release();
            base.Dispose(disposing);
        }

        private void SetSource(string call)
        {
            Require(call, RecorderState.Initial, RecorderState.Initialized);
            _state = RecorderState.Initialized;
        }

        private void Require(string call, RecorderState first, RecorderState second, Action then)
        {
            lock (_sync)
            {
                Require(call, first, second);
                then();
            }
        }

        private void Require(string call, params RecorderState[] allowed)
        {
            if (Array.IndexOf(allowed, _state) < 0)
            {
                throw new Java.Lang.IllegalStateException($"MediaRecorder.{call} called in state {_state}");
            }
        }
    }

    /// <summary>Reads a media file's length from its header: WAV (byte rate and data size) or MP4 (mvhd).</summary>
    internal static class MediaLength
    {
        public static int Milliseconds(string path)
        {
            try
            {
                using var stream = File.OpenRead(path);
                using var reader = new BinaryReader(stream);
                var header = reader.ReadBytes(12);
                if (header.Length == 12 && Encoding.ASCII.GetString(header, 0, 4) == "RIFF" && Encoding.ASCII.GetString(header, 8, 4) == "WAVE")
                {
                    return Wav(reader);
                }
                stream.Position = 0;
                return Mp4(reader, stream.Length);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return 0;
            }
        }

        private static int Wav(BinaryReader reader)
        {
            var byteRate = 0;
            while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
            {
                var id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                var size = reader.ReadUInt32();
                if (id == "fmt ")
                {
                    reader.ReadBytes(8);
                    byteRate = reader.ReadInt32();
                    reader.BaseStream.Position += size - 12;
                }
                else if (id == "data")
                {
                    return byteRate > 0 ? (int)(size * 1000L / byteRate) : 0;
                }
                else
                {
                    reader.BaseStream.Position += size + (size & 1);
                }
            }
            return 0;
        }

        private static int Mp4(BinaryReader reader, long end)
        {
            // Walks the boxes down to moov/mvhd (sizes and numbers are big-endian).
            while (reader.BaseStream.Position + 8 <= end)
            {
                var start = reader.BaseStream.Position;
                long size = BigEndian(reader.ReadBytes(4));
                var type = Encoding.ASCII.GetString(reader.ReadBytes(4));
                if (size == 1)
                {
                    size = BigEndian(reader.ReadBytes(8));
                }
                if (size < 8)
                {
                    return 0;
                }
                if (type == "moov")
                {
                    end = start + size;
                    continue;
                }
                if (type == "mvhd")
                {
                    var version = reader.ReadByte();
                    reader.ReadBytes(3);
                    reader.ReadBytes(version == 1 ? 16 : 8);
                    var timescale = BigEndian(reader.ReadBytes(4));
                    var duration = BigEndian(reader.ReadBytes(version == 1 ? 8 : 4));
                    return timescale > 0 ? (int)Math.Min(int.MaxValue, duration * 1000 / timescale) : 0;
                }
                reader.BaseStream.Position = start + size;
            }
            return 0;
        }

        private static long BigEndian(byte[] bytes)
        {
            long value = 0;
            foreach (var b in bytes)
            {
                value = (value << 8) | b;
            }
            return value;
        }
    }
}
