using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Localization
{
    /// <summary>
    /// Listens to the device location while a survey's contact or interview runs and keeps the
    /// latest position per survey, in the para data form (ILocationInfo.GetParaDataLocation).
    /// </summary>
    [Binding(typeof(ISurveyLocationCapture), Behavior = BindingBehavior.Singleton)]
    internal class SurveyLocationCapture : ISurveyLocationCapture
    {
        private readonly ILocationManager _locationManager;
        private readonly object _syncRoot = new object();
        private readonly Dictionary<string, JObject> _lastLocations = new Dictionary<string, JObject>();

        public SurveyLocationCapture(ILocationManager locationManager)
        {
            Ensure.ArgumentNotNull(locationManager, nameof(locationManager));
            _locationManager = locationManager;
        }

        public Task StartLocationCaptureAsync(string surveyId, bool autoStop)
        {
            return _locationManager.StartLocationListener((sender, e) => Keep(surveyId, e?.Location), 0, autoStop);
        }

        /// <summary>
        /// Stops listening; the position known then (null when there is none) is the survey's last
        /// location.
        /// </summary>
        public JObject StopLocationCapture(string surveyId)
        {
            var location = _locationManager.StopLocationListener().GetAwaiter().GetResult();
            Keep(surveyId, location);
            return GetLastLocation(surveyId);
        }

        public JObject GetLastLocation(string surveyId)
        {
            lock (_syncRoot)
            {
                JObject location;
                return surveyId != null && _lastLocations.TryGetValue(surveyId, out location) ? location : null;
            }
        }

        private void Keep(string surveyId, ILocationInfo location)
        {
            if (surveyId == null || location == null)
            {
                return;
            }

            lock (_syncRoot)
            {
                _lastLocations[surveyId] = location.GetParaDataLocation();
            }
        }
    }
}
