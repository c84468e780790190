// Stand-in for the Geolocator plugin's entry point (GeolocatorPlugin.CrossGeolocator) and its
// device implementation. This machine has no location hardware: positions come from the
// environment variable GEOLOCATOR_POSITIONS, a list of "latitude,longitude[,accuracy in metres]"
// entries separated by ';' (invariant culture, e.g. "52.37,4.89,12;52.38,4.90,8"). While
// listening, the entries are reported in turn, one every minimumTime, the last one repeating.
// Without the setting, location counts as switched off: no last known position, and listening
// reports PositionUnavailable.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using GeolocatorPlugin.Abstractions;

namespace GeolocatorPlugin
{
    public static class CrossGeolocator
    {
        private static readonly Lazy<IGeolocator> Implementation = new Lazy<IGeolocator>(() => new SettingGeolocator());

        /// <summary>
        /// Always true here, unlike the plugin, which reports false on platforms without an
        /// implementation.
        /// </summary>
        public static bool IsSupported => true;

        public static IGeolocator Current => Implementation.Value;
    }

    internal sealed class SettingGeolocator : IGeolocator
    {
        internal const string PositionsVariable = "GEOLOCATOR_POSITIONS";

        private readonly object _sync = new object();
        private CancellationTokenSource _listening;
        private Position _lastKnown;

        public double DesiredAccuracy { get; set; } = 100;

        public bool IsListening
        {
            get
            {
                lock (_sync)
                {
                    return _listening != null;
                }
            }
        }

        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled => ReadPositions().Count > 0;

        public event EventHandler<PositionEventArgs> PositionChanged;
        public event EventHandler<PositionErrorEventArgs> PositionError;

        public Task<Position> GetLastKnownLocationAsync()
        {
            var positions = ReadPositions();
            return Task.FromResult(_lastKnown ?? (positions.Count > 0 ? positions[0] : null));
        }

        /// <summary>
        /// minimumDistance, includeHeading and DesiredAccuracy are ignored here, unlike the plugin,
        /// where minimumDistance filters the updates.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false)
        {
            CancellationTokenSource listening;
            lock (_sync)
            {
                if (_listening != null)
                {
                    return Task.FromResult(false);
                }
                listening = _listening = new CancellationTokenSource();
            }

            var interval = minimumTime > TimeSpan.Zero ? minimumTime : TimeSpan.FromSeconds(1);
            _ = Task.Run(() => ReportAsync(interval, listening.Token));
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            lock (_sync)
            {
                if (_listening == null)
                {
                    return Task.FromResult(true);
                }
                _listening.Cancel();
                _listening = null;
            }
            return Task.FromResult(true);
        }

        private async Task ReportAsync(TimeSpan interval, CancellationToken token)
        {
            var positions = ReadPositions();
            if (positions.Count == 0)
            {
                PositionError?.Invoke(this, new PositionErrorEventArgs(GeolocationError.PositionUnavailable));
                return;
            }

            for (var index = 0; !token.IsCancellationRequested; index = Math.Min(index + 1, positions.Count - 1))
            {
                var source = positions[index];
                var position = new Position(source.Latitude, source.Longitude, source.Accuracy);
                _lastKnown = position;
                PositionChanged?.Invoke(this, new PositionEventArgs(position));
                try
                {
                    await Task.Delay(interval, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }

        private static List<Position> ReadPositions()
        {
            var result = new List<Position>();
            var setting = Environment.GetEnvironmentVariable(PositionsVariable);
            if (string.IsNullOrWhiteSpace(setting))
            {
                return result;
            }

            foreach (var entry in setting.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var parts = entry.Split(',', StringSplitOptions.TrimEntries);
                if (parts.Length >= 2
                    && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
                {
                    var accuracy = parts.Length > 2 && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var metres) ? metres : 10d;
                    result.Add(new Position(latitude, longitude, accuracy));
                }
            }
            return result;
        }
    }
}
