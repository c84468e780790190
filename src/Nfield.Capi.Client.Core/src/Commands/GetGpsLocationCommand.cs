/*
 * Produces the device location as JSON for the current interview's survey. The location is read
 * only when that survey's location tracking setting is enabled. Otherwise the result is a JSON
 * object with a "warning" key. Execute wraps the JSON in a CommandResult and passes it straight to
 * the callback. GetGpsLocation blocks the calling thread on the location manager's task. Any
 * exception is turned into a JSON object with an "error" key instead of being thrown, so callers
 * always get a JObject.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia;
using TordeRia.Nfield;
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Repositories;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetGpsLocation", false)]
    public class GetGpsLocationCommand : CommandWithoutParametersBase
    {
        private readonly ILocationManager _locationManager;
        private readonly ISurveySettingsRepository _surveySettingsRepository;
        private readonly ICurrentInterviewRepository _currentInterviewRepository;

        public GetGpsLocationCommand(ILocationManager locationManager, ICurrentInterviewRepository currentInterviewRepository, ISurveySettingsRepository surveySettingsRepository)
        {
            Ensure.ArgumentNotNull(locationManager, "locationManager");
            Ensure.ArgumentNotNull(surveySettingsRepository, "surveySettingsRepository");
            Ensure.ArgumentNotNull(currentInterviewRepository, "currentInterviewRepository");

            _locationManager = locationManager;
            _surveySettingsRepository = surveySettingsRepository;
            _currentInterviewRepository = currentInterviewRepository;
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(onComplete, "onComplete");
            // The callback runs on the same thread, after the blocking location read in
            // GetGpsLocation.
            CommandResult result = new CommandResult<JObject>(GetGpsLocation());
            onComplete(result);
        }

        public JObject GetGpsLocation()
        {
            JObject jsonLocation;
            // The setting value is compared with "True" ignoring case. "true" or "TRUE" enables
            // tracking, while "1", any other text or a missing setting gives the warning branch.
            if (
                 Boolean.TrueString.Equals(_surveySettingsRepository.GetSurveySetting(
                     _currentInterviewRepository.SurveyId, SurveySettingDefinition
                         .SurveyLocationTracking.Name)?.Value, StringComparison.OrdinalIgnoreCase)
            )
            {
                try
                {
                    // .Result waits synchronously for the last known location before converting it
                    // to paradata JSON.
                    jsonLocation = _locationManager.GetLastLocationAsync().Result.GetParaDataLocation();
                }
                catch (TaskCanceledException ex)
                {
                    // Timeout and cancellation both produce an error text prefixed with "Timeout:
                    // ".
                    jsonLocation = new JObject()
                    {
                        { "error", "Timeout: " + ex.Message }
                    };
                }
                catch (TimeoutException ex)
                {
                    jsonLocation = new JObject()
                    {
                        { "error", "Timeout: " + ex.Message }
                    };
                }
                catch (AggregateException ex)
                {
                    // Joins the aggregate's own message, a period and a space, and the first inner
                    // exception's message. An aggregate with no inner exceptions leaves an empty
                    // tail.
                    jsonLocation = new JObject()
                     {
                         { "error", ex.Message + ". " + ex.InnerExceptions?.FirstOrDefault()?.Message }
                     };
                }
                catch (Exception ex)
                {
                    // The catch-all catches any other failure, including one from
                    // GetParaDataLocation, and reports only its message.
                    jsonLocation = new JObject()
                    {
                        { "error", ex.Message }
                    };
                }
            }
            else
            {
                // Returns early, so the disabled case never touches the location manager.
                return new JObject() { { "warning", "Survey setting " + SurveySettingDefinition.SurveyLocationTracking.Name + " is not enabled." } };
            }

            return jsonLocation;
        }
    }
}
