/*
 * Checks before an interview whether a survey's location tracking can work. When the survey's
 * settings turn on location tracking, the device has location available and it is switched off, a
 * GPS-disabled dialog is shown and Cancel is reported. In all other cases Ok is reported.
 */
using TordeRia;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.Commands
{
    /// <summary>
    /// Registered as "CheckGps".
    /// </summary>
    [CommandDefinition("CheckGps", false)]
    public class CheckGpsCommand : CommandBase<CheckGpsCommandParameter>
    {
        private readonly ISurveySettingsRepository _surveySettingsRepository;
        private readonly ILocationManager _locationManager;
        private readonly IDialogPlugin _dialogPlugin;

        public CheckGpsCommand(ISurveySettingsRepository surveySettingsRepository, ILocationManager locationManager, IDialogPlugin dialogPlugin)
        {
            Ensure.ArgumentNotNull(surveySettingsRepository, nameof(surveySettingsRepository));
            Ensure.ArgumentNotNull(locationManager, nameof(locationManager));
            Ensure.ArgumentNotNull(dialogPlugin, nameof(dialogPlugin));

            _surveySettingsRepository = surveySettingsRepository;
            _locationManager = locationManager;
            _dialogPlugin = dialogPlugin;
        }

        protected override void Execute(CheckGpsCommandParameter parameter, System.Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, nameof(parameter));
            Ensure.ArgumentNotNull(onComplete, nameof(onComplete));

            var surveyId = parameter.SurveyId;

            // The conditions are evaluated left to right and stop at the first false one, so the
            // location manager is not queried for surveys without tracking. A device with no
            // location available at all passes with Ok.
            if (IsGpsRequiredForSurvey(surveyId) && _locationManager.IsLocationAvailable() && !_locationManager.IsLocationEnabled())
            {
                _dialogPlugin.ShowGpsDisabledDialog(surveyId);
                onComplete(CommandResult.Cancel);
                return;
            }

            onComplete(CommandResult.Ok);
        }

        /// <summary>
        /// Reads the survey's settings and returns the boolean value of the location tracking
        /// setting.
        /// </summary>
        private bool IsGpsRequiredForSurvey(string surveyId)
        {
            var surveySettings = _surveySettingsRepository.GetSurveySettings(surveyId);
            return surveySettings.GetSettingValue<bool>((string)SurveySettingDefinition.SurveyLocationTracking);
        }
    }
}
