// Stand-in for the Geolocator plugin's abstractions (GeolocatorPlugin.Abstractions: IGeolocator,
// Position, the position event arguments and GeolocationError).
using System;
using System.Threading.Tasks;

namespace GeolocatorPlugin.Abstractions
{
    public class Position
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude, double accuracy)
        {
            Latitude = latitude;
            Longitude = longitude;
            Accuracy = accuracy;
            Timestamp = DateTimeOffset.Now;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>Accuracy in metres.</summary>
        public double Accuracy { get; set; }

        public DateTimeOffset Timestamp { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) => Position = position;

        public Position Position { get; }
    }

    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized,
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error) => Error = error;

        public GeolocationError Error { get; }
    }

    public interface IGeolocator
    {
        /// <summary>Accuracy in metres that the caller wants.</summary>
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }

        event EventHandler<PositionEventArgs> PositionChanged;
        event EventHandler<PositionErrorEventArgs> PositionError;

        Task<Position> GetLastKnownLocationAsync();
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false);
        Task<bool> StopListeningAsync();
    }
}
