/*
 * Wraps a geolocator so one shared instance can start and stop position listening and keep the
 * latest reading. StartLocationListener subscribes to position and error events and resets the
 * stored reading. Each position update overwrites that reading in place and forwards it to an
 * optional callback. With autoStop on, listening ends when a reading is as accurate as requested
 * or when a timer of the configured length fires, whichever comes first. StopLocationListener
 * detaches everything and returns the stored reading, falling back to the device's last known
 * location when none exists.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using GeolocatorPlugin;
using GeolocatorPlugin.Abstractions;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Serilog;
using Timer = System.Timers.Timer;
using GeolocationError = GeolocatorPlugin.Abstractions.GeolocationError;

namespace Nfield.Capi.Client.Maui.Core.Location;

[Binding(typeof(ILocationManager), Behavior = BindingBehavior.Singleton)]
public class LocationManager : ILocationManager
{
    /// <summary>
    /// Zero distance and a one-second interval ask for updates even when the device has not moved.
    /// </summary>
    private const double MinimumDistanceBetweenUpdates = 0.0;
    private const bool IncludeHeading = false;
    private const int RequiredAccuracyDefaultMeters = 100;
    /// <summary>
    /// Timer length in milliseconds: 30 seconds.
    /// </summary>
    private const int Timeout = 30 * 1000;
    private readonly TimeSpan _minimumTimeBetweenUpdates = TimeSpan.FromSeconds(1);
    private EventHandler<IEventArgsLocationInfo>? _LocationChangedListener;
    private bool _autoStop;
    private readonly IEnvironmentFuncs _environmentFuncs;
    private readonly Timer _timer;
    private readonly ILogger _logger;

    /// <summary>
    /// Replaced by each start or last-location request and mutated in place by position updates, so
    /// a reference handed out earlier keeps changing while listening continues.
    /// </summary>
    internal LocationInfo? _currentLocation;
    private readonly IGeolocator _geolocator;

    public LocationManager(IEnvironmentFuncs environmentFuncs, IGeolocator geolocator, ILogger logger) : this(
        environmentFuncs, geolocator, logger, Timeout)
    {
    }

    /// <summary>
    /// timeout is in milliseconds and only sets the auto-stop timer's interval; the timer is not
    /// started here.
    /// </summary>
    public LocationManager(IEnvironmentFuncs environmentFuncs, IGeolocator geolocator, ILogger logger, int timeout)
    {
        Ensure.ArgumentNotNull(environmentFuncs, nameof(environmentFuncs));
        Ensure.ArgumentNotNull(geolocator, nameof(geolocator));
        Ensure.ArgumentNotNull(logger, nameof(logger));

        _logger = logger.ForContext(GetType());

        _geolocator = geolocator;

        _environmentFuncs = environmentFuncs;
        _timer = new Timer(timeout);
    }

    public void DisplaySettings()
    {
        if (_geolocator.IsGeolocationAvailable)
        {
            _environmentFuncs.OpenLocationSettings();
        }
        else
        {
            _logger.Error("Geolocation is not Available on this device");
        }
    }

    /// <summary>
    /// Builds a fresh reading from the last known position; when there is none, the coordinates
    /// stay 0 and only the enabled flag is meaningful.
    /// </summary>
    public async Task<ILocationInfo?> GetLastLocationAsync()
    {
        _logger.Information("Getting Last location");

        var position = await _geolocator.GetLastKnownLocationAsync().ConfigureAwait(false);

        _currentLocation = new LocationInfo(_geolocator.IsGeolocationEnabled);

        if (position != null)
        {
            _currentLocation.Latitude = position.Latitude;
            _currentLocation.Longitude = position.Longitude;
            _currentLocation.Accuracy = position.Accuracy;
        }

        return _currentLocation;
    }

    public bool IsLocationEnabled()
    {
        return _geolocator.IsGeolocationAvailable && _geolocator.IsGeolocationEnabled;
    }

    public bool IsLocationAvailable()
    {
        return _geolocator.IsGeolocationAvailable;
    }

    public Task StartLocationListener()
    {
        return StartLocationListener(null, RequiredAccuracyDefaultMeters, false);
    }

    public Task StartLocationListener(bool autoStop)
    {
        return StartLocationListener(null, RequiredAccuracyDefaultMeters, autoStop);
    }

    public Task StartLocationListener(EventHandler<IEventArgsLocationInfo>? LocationListener)
    {
        return StartLocationListener(LocationListener, RequiredAccuracyDefaultMeters, false);
    }

    /// <summary>
    /// Accuracy and the autoStop flag are applied even when already listening, so a second call can
    /// change when the running session stops, but it keeps the earlier callback.
    /// </summary>
    public async Task StartLocationListener(EventHandler<IEventArgsLocationInfo>? LocationListener, double requiredAccuracy, bool autoStop)
    {
        _geolocator.DesiredAccuracy = requiredAccuracy;
        _autoStop = autoStop;
        if (!_geolocator.IsListening)
        {
            _logger.Debug("Location listener has started");
            // Reset before subscribing so OnPositionChanged always has a non-null reading to write
            // into.
            _currentLocation = new LocationInfo(_geolocator.IsGeolocationEnabled);
            _LocationChangedListener = LocationListener;
            _geolocator.PositionChanged += OnPositionChanged;
            _geolocator.PositionError += OnPositionError;
            await _geolocator.StartListeningAsync(_minimumTimeBetweenUpdates, MinimumDistanceBetweenUpdates, IncludeHeading).ConfigureAwait(false);
            if (autoStop)
            {
                // When the timeout elapses without an accurate enough fix, listening stops anyway.
                _timer.Elapsed += new ElapsedEventHandler(async (sender, args) => await StopLocationListener().ConfigureAwait(false));

                _timer.Start();
            }

        }
        else
        {
            _logger.Debug("Location listener is already listening");
        }
    }

    public async Task<ILocationInfo?> StopLocationListener()
    {
        if (_geolocator.IsListening)
        {
            _logger.Debug("Location listener has stoped");
            // Stopping the timer here keeps it from firing again after an accuracy-based stop.
            _timer.Stop();
            _LocationChangedListener = null;
            _geolocator.PositionChanged -= OnPositionChanged;
            _geolocator.PositionError -= OnPositionError;
            await _geolocator.StopListeningAsync().ConfigureAwait(false);
        }
        else
        {
            _logger.Debug("Location listener is already stoped");
        }

        // The stored reading is null only if neither a start nor a last-location request has run
        // yet.
        return _currentLocation ?? await GetLastLocationAsync();
    }

    private void OnPositionChanged(object? sender, PositionEventArgs e)
    {
        _logger.Debug("Location has changed");

        var position = e.Position;

        if (position != null)
        {
            _currentLocation!.Latitude = position.Latitude;

            _currentLocation.Longitude = position.Longitude;

            _currentLocation.Accuracy = position.Accuracy;

            if (_LocationChangedListener != null)
            {
                _LocationChangedListener(this, new LocationEventArgs(_currentLocation));
            }

            // Example: with the default of 100 m, a reading accurate to 35 m stops listening,
            // while one at 150 m keeps it running.
            if (_autoStop && position.Accuracy <= _geolocator.DesiredAccuracy)
            {
                // Blocks the event callback until unsubscribing and stopping complete.
                StopLocationListener().Wait();
            }
        }
    }

    private void OnPositionError(object? sender, PositionErrorEventArgs e)
    {
        // Other error kinds are ignored without logging.
        switch (e.Error)
        {
            case GeolocationError.PositionUnavailable:
                _logger.Error("The provider was unable to retrieve any position data");
                break;
            case GeolocationError.Unauthorized:
                _logger.Error("The app is not, or no longer, authorized to receive location data.");
                break;
        }
    }
}
