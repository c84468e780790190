/*
 * Tracks the device location by registering one listener each for the GPS and network providers.
 * Each listener keeps its most accurate fix and its latest fix that has an accuracy, and passes
 * every fix to the UI plugin. StartLocationTracking and StopLocationTracking are serialized on
 * _syncRoot, and a start is ignored while tracking is already running. With autoStop, tracking
 * ends when a fix meets the required accuracy or when the 30-second timer fires, and both paths
 * call StopLocationTracking. Stopping captures the best fix as a JSON object that stays in
 * BestLocationParaData until the next start.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Android.App;
using Android.Locations;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.Plugins;
using Newtonsoft.Json.Linq;
using Serilog;
using static System.Convert;
using static Android.App.Application;
using static Android.Content.Context;
using static Android.Locations.LocationManager;
using static Android.OS.Looper;
using Exception = Java.Lang.Exception;
using LocationManager = Android.Locations.LocationManager;

namespace Nfield.Capi.Client.Core
{
    [Binding(typeof(ICapiLocationTracker), Behavior = BindingBehavior.Shared)]
    public class CapiLocationTracker : DisposableObject, ICapiLocationTracker
    {
        /// <summary>
        /// Updates are requested every second, with no minimum movement between them.
        /// </summary>
        private const int RequestInterval = 1000; // in ms
        private const int RequestDistance = 0; // in m
        /// <summary>
        /// The auto-stop timeout of 30 000 ms is used as the timer interval.
        /// </summary>
        private const int MaxDuration = 30 * 1000; // In ms
        private readonly int _requiredAccuracyDefault;
        /// <summary>
        /// Accuracy radius in metres used when the caller passes zero or a negative value.
        /// </summary>
        private const int DefaultRequiredAccuracyDefault = 100; // in m

        private readonly ILocationListenerPlugin _locationListenerPlugin;
        private readonly ILogger _log;
        private readonly LocationManager _locationManager;
        private LocationListener _gpsListener;
        private LocationListener _networkListener;
        private readonly object _syncRoot = new object();
        private readonly System.Timers.Timer _timer;
        /// <summary>
        /// Null from each start until the next stop, which fills it from the best tracked fix.
        /// </summary>
        public JObject BestLocationParaData { get; private set; }

        /// <summary>
        /// The public constructor fixes the default required accuracy at 100 m.
        /// </summary>
        public CapiLocationTracker(ILocationListenerPlugin locationListenerPlugin, ILogger log)
            : this(locationListenerPlugin, log, DefaultRequiredAccuracyDefault)
        {
            Ensure.ArgumentNotNull(locationListenerPlugin, "LocationListenerPlugin");
            Ensure.ArgumentNotNull(log, nameof(log));

            _locationListenerPlugin = locationListenerPlugin;
            _log = log.ForContext(GetType());
            _locationManager = (LocationManager)Context.GetSystemService(LocationService);
            _timer = new System.Timers.Timer(MaxDuration);
        }

        internal CapiLocationTracker(ILocationListenerPlugin locationListenerPlugin, ILogger log, int requiredAccuracyDefault)
        {
            Ensure.ArgumentNotNull(locationListenerPlugin, "LocationListenerPlugin");
            Ensure.ArgumentNotNull(log, nameof(log));

            _locationListenerPlugin = locationListenerPlugin;
            _requiredAccuracyDefault = requiredAccuracyDefault;
            _log = log.ForContext(GetType());
            _locationManager = (LocationManager)Context.GetSystemService(LocationService);
            _timer = new System.Timers.Timer(MaxDuration);
        }

        public void StartLocationTracking(bool autoStop, int requiredAccuracy)
        {
            _log.Verbose("StartLocationTracking - enter");
            lock (_syncRoot)
            {
                _log.Debug("StartLocationTracking - inside lock");
                if (IsAlreadyStarted)
                {
                    _log.Debug("Location tracking already started...");
                    return;
                }
                IsAlreadyStarted = true;
                // A requiredAccuracy of 0 becomes the 100 m default, while 25 stays 25.
                CreateLocationListeners(autoStop, requiredAccuracy > 0 ? requiredAccuracy : _requiredAccuracyDefault);
                // Cleared so the next stop builds fresh data instead of returning the previous
                // session's result.
                BestLocationParaData = null;
                if (autoStop)
                {
                    // Elapsed runs on a thread-pool thread after 30 s, and StopLocationTracking
                    // then stops the timer.
                    _timer.Elapsed += (sender, args) => StopLocationTracking();
                    _timer.Start();
                }
            }
            _log.Verbose("StartLocationTracking - exit");
        }

        public JObject StopLocationTracking()
        {
            _log.Verbose("StopTracking - enter");
            lock (_syncRoot)
            {
                _log.Debug("StopTracking - inside lock");
                _timer.Stop();
                // The best fix is read before the listeners are removed and disposed. A later stop
                // in the same session, such as the timer firing after the accuracy was reached,
                // returns the same object. If no fix arrived, the JSON holds only the two provider
                // flags.
                if (BestLocationParaData == null)
                {
                    BestLocationParaData = GetBestLocationParaData();
                }
                // Listeners are removed and cleared only while running, so a repeated stop just
                // returns the captured data.
                if (IsAlreadyStarted)
                {
                    IsAlreadyStarted = false;
                    _gpsListener = StopLocationListener(_gpsListener);
                    _networkListener = StopLocationListener(_networkListener);
                }
                _log.Verbose("StopTracking Exit");

                return BestLocationParaData;
            }
        }

        public JObject LastLocationParaData
        {
            get
            {
                // Built from the latest accuracy-bearing fix, or null when there is no listener or
                // no such fix, as before a start or after a stop clears the listeners.
                var lastLocation = GetLastLocationWithAccuracy();
                return lastLocation == null ? null : CreateLocationParaData(lastLocation);
            }
        }

        internal bool IsAlreadyStarted { get; private set; }

        private void CreateLocationListeners(bool autoStop, int requiredAccuracy)
        {
            _gpsListener = CreateLocationListener(GpsProvider, autoStop, requiredAccuracy);
            _networkListener = CreateLocationListener(NetworkProvider, autoStop, requiredAccuracy);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private LocationListener CreateLocationListener(string provider, bool autoStop, int requiredAccuracy)
        {
            var listener = new LocationListener(this, _locationListenerPlugin, autoStop, requiredAccuracy);

            try
            {
                // Passing the main looper delivers OnLocationChanged on the UI thread.
                _locationManager.RequestLocationUpdates(provider, RequestInterval, RequestDistance, listener, MainLooper);
                return listener;
            }
            catch (Exception ex)
            {
                _log.Error("Error listening for location: {0}", ex.Message);
                listener.Dispose();
            }

            return null;
        }

        private LocationListener StopLocationListener(ILocationListener listener)
        {
            if (listener != null)
            {
                // Updates are removed before disposal so Android does not call back into a
                // disposed wrapper.
                _locationManager.RemoveUpdates(listener);
                listener.Dispose();
            }

            // Used to null-out the passed-in listener variable
            return null;
        }

        private JObject GetBestLocationParaData() =>
            CreateLocationParaData(GetBestTrackedLocationSoFar());

        /// <summary>
        /// The provider flags are read when the JSON is built, not when the fix arrived.
        /// Convert.ToInt32 rounds a float to the nearest even integer, so an accuracy of 12.5 gives
        /// 12 and 13.5 gives 14.
        /// </summary>
        private static JObject CreateLocationParaData(Android.Locations.Location location)
        {
            var paraData = new JObject();
            LocationManager locationManager = (LocationManager)Application.Context.GetSystemService(LocationService);
            paraData["GPSEnabled"] = locationManager.IsProviderEnabled(GpsProvider);
            paraData["NetworkEnabled"] = locationManager.IsProviderEnabled(NetworkProvider);
            if (location != null)
            {
                paraData["latitude"] = location.Latitude;
                paraData["longitude"] = location.Longitude;
                paraData["provider"] = location.Provider;
                if (location.HasAccuracy)
                {
                    paraData["accuracy"] = ToInt32(location.Accuracy);
                }
            }
            return paraData;
        }

        /// <summary>
        /// The GPS listener wins, and the network listener is used only when the GPS listener is
        /// null or has no such fix.
        /// </summary>
        private Android.Locations.Location GetLastLocationWithAccuracy() =>
            _gpsListener?.LastLocationWithAccuracy ?? _networkListener?.LastLocationWithAccuracy;

        /// <summary>
        /// Same order as above: GPS first, then network.
        /// </summary>
        private Android.Locations.Location GetBestTrackedLocationSoFar() =>
            _gpsListener?.BestLocation ?? _networkListener?.BestLocation;

        /// <summary>
        /// Disposal stops the timer and unregisters both listeners, whether or not tracking is
        /// running.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _timer.Dispose();
                StopLocationListener(_gpsListener);
                StopLocationListener(_networkListener);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be registered with Android's LocationManager;
        /// each instance reports to its tracker and to the UI plugin.
        /// </summary>
        private class LocationListener : Java.Lang.Object, ILocationListener
        {
            private readonly CapiLocationTracker _tracker;
            private readonly ILocationListenerPlugin _locationListenerPlugin;
            private readonly bool _stopWhenRequiredDistanceReached;
            private readonly int _requiredAccuracy;

            public LocationListener(
                CapiLocationTracker tracker,
                ILocationListenerPlugin locationListenerPlugin,
                bool stopWhenRequiredDistanceReached,
                int requiredAccuracy)
            {
                _tracker = tracker;
                _locationListenerPlugin = locationListenerPlugin;
                _stopWhenRequiredDistanceReached = stopWhenRequiredDistanceReached;
                _requiredAccuracy = requiredAccuracy;
            }

            /// <summary>
            /// Constructor used by the Android runtime when it wraps an existing Java-side
            /// instance.
            /// </summary>
            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            public LocationListener(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
                : base(handle, transfer)
            {
            }

            public Android.Locations.Location BestLocation { get; private set; }
            public Android.Locations.Location LastLocationWithAccuracy { get; private set; }

            public void OnLocationChanged(Android.Locations.Location location)
            {
                Ensure.ArgumentNotNull(location, nameof(location));

                // The first fix, or any fix replacing a best one that lacks accuracy, is kept.
                // After that, only a strictly smaller radius replaces it: with best at 20 m, a new
                // fix at 15 m wins, 20 m does not, and a fix without accuracy does not.
                if (BestLocation == null || !BestLocation.HasAccuracy)
                {
                    BestLocation = location;
                }
                else if (location.HasAccuracy && location.Accuracy < BestLocation.Accuracy)
                {
                    BestLocation = location;
                }

                if (location.HasAccuracy)
                {
                    LastLocationWithAccuracy = location;
                }

                LocationManager locationManager = (LocationManager) Application.Context.GetSystemService(LocationService);
                _locationListenerPlugin.NotifyUiLocationChanged(
                    location.Latitude, location.Longitude, location.Accuracy,
                    location.Provider, locationManager.IsProviderEnabled(GpsProvider), locationManager.IsProviderEnabled(NetworkProvider));

                // With a required accuracy of 100 m, a fix at 80 m stops tracking from inside this
                // callback, and StopLocationTracking then removes and disposes this listener.
                if (_stopWhenRequiredDistanceReached && location.HasAccuracy && location.Accuracy <= _requiredAccuracy)
                {
                    _tracker.StopLocationTracking();
                }
            }

            public void OnProviderDisabled(string provider)
            {
            }

            public void OnProviderEnabled(string provider)
            {
            }

            public void OnStatusChanged(string provider, Android.Locations.Availability status, Android.OS.Bundle extras)
            {
            }
        }
    }
}
