/*
 * Tracks whether the device's position meets an interview's required accuracy and publishes that
 * status to the view. LoadInterviewLocationContext replaces the status for a new context, works
 * out whether the interview can continue, and starts location acquisition when accuracy is
 * required but not yet met. StartLocationAsync first tries the manager's last known location
 * through CheckAndUpdateLocation and subscribes a listener only if that fix is not good enough.
 * Each reported position then reaches CheckAndUpdateLocation through OnPositionChanged, which
 * keeps the best fix and stops the listener once accuracy is reached. All methods mutate the one
 * shared _locationStatusData instance and republish it through RefreshViewData.
 */
namespace Nfield.Capi.Client.Forms.ViewModels.Location
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;
    using Core.Business.Models;
    using Core.FormsInterfaces;
    using Nfield.Capi.Client.Forms.Models;
    using Nfield.Capi.Client.Forms.Resources;
    using TordeRia;
    using Serilog;

    public class LocationValidationViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared status object that every method mutates in place; the view only sees changes
        /// after RefreshViewData reassigns it through LocationStatusData.
        /// </summary>
        private LocationStatus _locationStatusData;

        private readonly ILogger _logger;
        private readonly ILocationManager _locationManager;

        public LocationStatus LocationStatusData
        {
            get => this._locationStatusData;
            // The setter always raises the notification, even when the same instance is assigned
            // again, and RefreshViewData depends on that.
            set { this._locationStatusData = value; this.OnPropertyChanged("LocationStatusData"); }
        }

        public LocationValidationViewModel(ILogger logger, ILocationManager locationManager)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(locationManager, "locationManager");
            this._logger = logger;
            this._locationManager = locationManager;

            this.LoadingText = StringResources.location_loading;

            // Placeholder status with an empty context, so bindings have a non-null object before
            // LoadInterviewLocationContext runs.
            this._locationStatusData = new LocationStatus(new InterviewLocationContext())
            {
                CanContinue = false,
                IsAccuracyAchieved = false,
                LocationRunning = false,
                CanRetry = false,
                InfoText = string.Empty
            };
        }

        /// <summary>
        /// Event passed to the location manager when listening starts; OnPositionChanged is
        /// attached to it in StartLocationAsync.
        /// </summary>
        internal event EventHandler<IEventArgsLocationInfo> _LocationChangedListener;

        /// <summary>
        /// Returns LocationWaitSeconds only when a required accuracy is set, is not already met,
        /// and a wait is configured; otherwise it returns null. For example, with required 10,
        /// current 25 and wait 30, it starts location acquisition and returns 30.
        /// </summary>
        public int? LoadInterviewLocationContext(InterviewLocationContext locationContext)
        {
            this._logger.Debug("Loading Interview Location Context");
            int? locationWaitSeconds = null;
            // Assigns the field directly, so no notification goes out until RefreshViewData at the
            // end.
            this._locationStatusData = new LocationStatus(locationContext)
            {
                CanContinue = false,
                IsAccuracyAchieved = false,
                LocationRunning = false,
                CanRetry = false,
                InfoText = StringResources.location_info_retry
            };

            // A smaller accuracy value is better, and both values must be present: current 8
            // against required 10 counts as achieved, while current 12 does not.
            if (this._locationStatusData.InterviewLocationContext.RequiredAccuracy != null &&
                this._locationStatusData.InterviewLocationContext.CurrentAccuracy != null &&
                this._locationStatusData.InterviewLocationContext.CurrentAccuracy <=
                this._locationStatusData.InterviewLocationContext.RequiredAccuracy)
            {
                this._locationStatusData.IsAccuracyAchieved = true;
                this._locationStatusData.InfoText = StringResources.location_info_accuracy_achieved;
            }

            // Continuing is allowed when no wait is configured or accuracy is already met; with
            // wait 30 and accuracy not met, CanContinue stays false until CheckAndUpdateLocation
            // sets it.
            this._locationStatusData.CanContinue = this._locationStatusData.
                InterviewLocationContext.LocationWaitSeconds == null ||
                this._locationStatusData.IsAccuracyAchieved;

            if (this._locationStatusData.InterviewLocationContext.RequiredAccuracy != null &&
                !this._locationStatusData.IsAccuracyAchieved)
            {
                // The task is not awaited, so the LocationRunning check below sees true only if
                // StartLocationAsync reached the listener setup before its first real await
                // yielded.
                this.StartLocationAsync().ConfigureAwait(false);
                if (this._locationStatusData.InterviewLocationContext.LocationWaitSeconds != null)
                {
                    locationWaitSeconds = this._locationStatusData.InterviewLocationContext.LocationWaitSeconds;
                }
            }

            // Retry is offered whenever accuracy is not met and no listener is running, for
            // example when no accuracy is required and nothing was started.
            if (!this._locationStatusData.IsAccuracyAchieved && !this._locationStatusData.LocationRunning)
            {
                this._locationStatusData.CanRetry = true;
            }

            this.RefreshViewData();

            return locationWaitSeconds;
        }

        public async Task StartLocationAsync()
        {
            // When a listener is already running, both steps are skipped and the call only
            // republishes the status.
            var startLocationListener = !this._locationStatusData.LocationRunning;
            if (startLocationListener)
            {
                var latestLocation = await this._locationManager.GetLastLocationAsync().ConfigureAwait(true);
                // If the last known fix already meets the required accuracy,
                // CheckAndUpdateLocation has marked it achieved, so no listener is started.
                startLocationListener = !this.CheckAndUpdateLocation(latestLocation);
            }

            if (startLocationListener)
            {
                this._logger.Debug("Last Known Location not valid. Starting Location Listener...");
                // Location must be both available and enabled; otherwise LocationRunning stays
                // false and only the disabled message is shown.
                if (this._locationManager.IsLocationAvailable() && this._locationManager.IsLocationEnabled())
                {
                    this._locationStatusData.LocationRunning = true;
                    this._locationStatusData.CanRetry = false;

                    if (this._locationStatusData.InterviewLocationContext.RequiredAccuracy == null)
                    {
                        this._locationStatusData.InfoText = StringResources.location_info_retry;
                    }
                    else
                    {
                        this._locationStatusData.InfoText = StringResources.location_info_accurate_required;
                    }

                    // The handler is attached before the event's delegate is handed to the
                    // manager, so the manager receives a delegate that includes OnPositionChanged.
                    this._LocationChangedListener += this.OnPositionChanged;
                    await this._locationManager.StartLocationListener(this._LocationChangedListener).
                        ConfigureAwait(false);
                }
                else
                {
                    this._locationStatusData.InfoText = StringResources.location_info_location_disabled;
                }
            }

            this.RefreshViewData();
        }

        public void StopLocation()
        {
            this._logger.Debug("Stoping Location Listener...");
            // The manager is called only when a listener is running, and that call is not awaited;
            // the flag is cleared in either case.
            if (this._locationStatusData.LocationRunning)
            {
                this._locationManager.StopLocationListener().ConfigureAwait(false);
            }

            this._locationStatusData.LocationRunning = false;
            this.RefreshViewData();
        }

        public void RefreshViewData()
        {
            // Reassigns the same instance purely to raise the property-changed notification.
            this.LocationStatusData = this._locationStatusData;
        }

        /// <summary>
        /// Accepts a fix only if its accuracy is positive and no better fix is stored, so the
        /// context always holds the best fix so far, even one that misses the requirement. With a
        /// stored 20 and a required 10, a fix of 15 is stored and the method returns false; a later
        /// fix of 8 is stored, marks accuracy achieved, stops listening and returns true. With no
        /// required accuracy the comparison is false, so the method never returns true.
        /// </summary>
        internal bool CheckAndUpdateLocation(ILocationInfo location)
        {
            var validLocation = false;
            var currentInterviewLocationContext = this._locationStatusData.InterviewLocationContext;

            if (location != null && location.Accuracy > 0.0 && (currentInterviewLocationContext.CurrentAccuracy == null ||
                currentInterviewLocationContext.CurrentAccuracy >= location.Accuracy))
            {
                currentInterviewLocationContext.CurrentAccuracy = location.Accuracy;
                currentInterviewLocationContext.Latitude = location.Latitude;
                currentInterviewLocationContext.Longitude = location.Longitude;

                if (currentInterviewLocationContext.CurrentAccuracy <=
                    currentInterviewLocationContext.RequiredAccuracy)
                {
                    this._locationStatusData.CanContinue = true;
                    this._locationStatusData.IsAccuracyAchieved = true;
                    this._locationStatusData.InfoText = StringResources.location_info_accuracy_achieved;
                    // StopLocation also republishes the status, in addition to the refresh that
                    // follows.
                    this.StopLocation();
                    validLocation = true;
                }

                this.RefreshViewData();
            }

            return validLocation;
        }

        private void OnPositionChanged(object sender, IEventArgsLocationInfo e)
        {
            // The result is ignored; a fix that meets the requirement already stops the listener
            // inside CheckAndUpdateLocation.
            this.CheckAndUpdateLocation(e.Location);
        }
    }
}
