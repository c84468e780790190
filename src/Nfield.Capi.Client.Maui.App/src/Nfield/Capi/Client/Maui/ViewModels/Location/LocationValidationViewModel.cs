/*
 * Tracks how accurate the device's position is for an interview, compares it with a required
 * accuracy, and keeps one status object that the view binds to. LoadInterviewLocationContext
 * builds a fresh status from the interview context, decides whether the user may continue, and
 * starts listening when an accuracy is required but not yet met. StartLocationAsync first offers
 * the last known location to CheckAndUpdateLocation. If that fix does not meet the requirement, it
 * attaches OnPositionChanged and starts the manager's listener. Every later fix goes through
 * CheckAndUpdateLocation, which calls StopLocation once the requirement is met. Changes reach the
 * view only through RefreshViewData.
 */
using Serilog;
using TordeRia;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.Models;
using StringResources = Nfield.Capi.Client.Maui.App.Resources.StringResources;

namespace Nfield.Capi.Client.Maui.ViewModels.Location
{
    public class LocationValidationViewModel : BaseViewModel
    {
        /// <summary>
        /// The one status object that every method mutates in place; the bound property below
        /// exposes it.
        /// </summary>
        private LocationStatus _locationStatusData;

        private readonly ILogger _logger;
        private readonly ILocationManager _locationManager;

        /// <summary>
        /// The setter raises the change notification even when the same reference is assigned,
        /// which is what makes RefreshViewData work after in-place edits.
        /// </summary>
        public LocationStatus LocationStatusData
        {
            get { return _locationStatusData; }
            set
            {
                _locationStatusData = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// OnPositionChanged is attached here, and the event itself is handed to the manager's
        /// listener, so each position update reaches CheckAndUpdateLocation.
        /// </summary>
        internal event EventHandler<IEventArgsLocationInfo> _LocationChangedListener;

        public LocationValidationViewModel(ILogger logger, ILocationManager locationManager)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(locationManager, nameof(locationManager));

            _logger = logger;
            _locationManager = locationManager;

            LoadingText = StringResources.location_loading;

            // Define a default to avoid null references.
            _locationStatusData = new LocationStatus(new Nfield.Capi.Client.Core.Business.Models.InterviewLocationContext())
            {
                CanContinue = false,
                IsAccuracyAchieved = false,
                LocationRunning = false,
                CanRetry = false,
                InfoText = string.Empty
            };
        }

        #region public methods
        /// <summary>
        /// Returns how many seconds to wait for GPS, or null. Example: with required 10, current 15
        /// and wait 30, accuracy is not met, CanContinue is false, listening starts and 30 is
        /// returned. With wait null, CanContinue is true and null is returned, even though
        /// listening still starts.
        /// </summary>
        public int? LoadInterviewLocationContext(Nfield.Capi.Client.Core.Business.Models.InterviewLocationContext locationContext)
        {
            _logger.Debug("Loading Interview Location Context");
            int? waitForGpsSeconds = null;

            _locationStatusData = new LocationStatus(locationContext)
            {
                CanContinue = false,
                IsAccuracyAchieved = false,
                LocationRunning = false,
                CanRetry = false,
                InfoText = StringResources.location_info_retry
            };

            // Check if accuracy achieved
            if (_locationStatusData.InterviewLocationContext.RequiredAccuracy != null &&
                _locationStatusData.InterviewLocationContext.CurrentAccuracy != null &&
                _locationStatusData.InterviewLocationContext.CurrentAccuracy <= _locationStatusData.InterviewLocationContext.RequiredAccuracy)
            {
                _locationStatusData.IsAccuracyAchieved = true;
                _locationStatusData.InfoText = StringResources.location_info_accuracy_achieved;
            }

            // We can continue if no wait is required
            _locationStatusData.CanContinue = _locationStatusData.InterviewLocationContext.LocationWaitSeconds == null || _locationStatusData.IsAccuracyAchieved;

            // We have to start the location if an accuracy is required and not achieved yet
            if (_locationStatusData.InterviewLocationContext.RequiredAccuracy != null && !_locationStatusData.IsAccuracyAchieved)
            {
                // This call is not awaited. Whether LocationRunning is already true when the retry
                // check below runs depends on how far StartLocationAsync gets before its first
                // incomplete await.
                StartLocationAsync().ConfigureAwait(false);

                if (_locationStatusData.InterviewLocationContext.LocationWaitSeconds != null)
                {
                    waitForGpsSeconds = _locationStatusData.InterviewLocationContext.LocationWaitSeconds;
                }
            }

            // The flow done, show the retry button
            if (!_locationStatusData.IsAccuracyAchieved && !_locationStatusData.LocationRunning)
            {
                _locationStatusData.CanRetry = true;
            }

            RefreshViewData();

            return waitForGpsSeconds;
        }

        /// <summary>
        /// If a listener is already running, this only refreshes the view. Otherwise the flag ends
        /// up true when the last known fix did not reach the required accuracy, so live updates are
        /// needed.
        /// </summary>
        public async Task StartLocationAsync()
        {
            bool validLocation = !_locationStatusData.LocationRunning;

            if (validLocation)
                validLocation = !CheckAndUpdateLocation(await _locationManager.GetLastLocationAsync().ConfigureAwait(true));

            if (validLocation)
            {
                _logger.Debug("Last Known Location not valid. Starting Location Listener...");

                // A listener starts only when location is both available and enabled; otherwise
                // LocationRunning stays false and only the info text changes.
                if (_locationManager.IsLocationAvailable() && _locationManager.IsLocationEnabled())
                {
                    _locationStatusData.LocationRunning = true;
                    _locationStatusData.CanRetry = false;

                    if (_locationStatusData.InterviewLocationContext.RequiredAccuracy == null)
                    {
                        _locationStatusData.InfoText = StringResources.location_info_retry;
                    }
                    else
                    {
                        _locationStatusData.InfoText = StringResources.location_info_accurate_required;
                    }

                    // The handler is attached before the listener starts, so the first update
                    // already has somewhere to go.
                    _LocationChangedListener += OnPositionChanged;
                    // Running this inside awaits makes the UI to load the Task and run it inside a background thread
                    // but still its using UI Thread, for that reason we need to use ConfigureAwait(false)
                    await _locationManager.StartLocationListener(_LocationChangedListener).ConfigureAwait(false);
                }
                else
                {
                    _locationStatusData.InfoText = StringResources.location_info_location_disabled;
                }
            }

            RefreshViewData();
        }

        /// <summary>
        /// The manager is told to stop only while running, and that stop is not awaited; the
        /// running flag is cleared in every case.
        /// </summary>
        public void StopLocation()
        {
            _logger.Debug("Stoping Location Listener...");
            if (_locationStatusData.LocationRunning)
            {
                _ = _locationManager.StopLocationListener().ConfigureAwait(false);
            }

            _locationStatusData.LocationRunning = false;
            RefreshViewData();
        }

        public void RefreshViewData()
        {
            LocationStatusData = _locationStatusData;
        }
        #endregion

        #region internal methods
        /// <summary>
        /// Returns true only when the required accuracy is reached. A fix is taken only if its
        /// accuracy is positive and no worse than the stored one. Example: stored 12, new 8,
        /// required 10 stores 8, the comparison 8 &lt;= 10 succeeds and location stops. A new 14
        /// against a stored 12 is ignored and returns false.
        /// </summary>
        internal bool CheckAndUpdateLocation(ILocationInfo location)
        {
            bool result = false;

            Nfield.Capi.Client.Core.Business.Models.InterviewLocationContext interviewLocationContext = _locationStatusData.InterviewLocationContext;
            if (location != null && location.Accuracy > 0 && (interviewLocationContext.CurrentAccuracy == null || interviewLocationContext.CurrentAccuracy >= location.Accuracy))
            {
                interviewLocationContext.CurrentAccuracy = location.Accuracy;
                interviewLocationContext.Latitude = location.Latitude;
                interviewLocationContext.Longitude = location.Longitude;
                interviewLocationContext.LocationValidationState = "ForceWait";

                // Check if accuracy is achieved
                if (interviewLocationContext.CurrentAccuracy <= interviewLocationContext.RequiredAccuracy)
                {
                    _locationStatusData.CanContinue = true;
                    _locationStatusData.IsAccuracyAchieved = true;
                    _locationStatusData.InfoText = StringResources.location_info_accuracy_achieved;
                    StopLocation();
                    result = true;
                }

                RefreshViewData();
            }

            return result;
        }

        private void OnPositionChanged(object sender, IEventArgsLocationInfo e)
        {
            // Validate and update location information
            CheckAndUpdateLocation(e.Location);
        }
        #endregion
    }
}
