/*
 * Checks before a survey starts whether location tracking can work. When the survey's settings
 * require tracking and the device has GPS but its provider is switched off, the command shows a
 * GPS-disabled dialog and reports Cancel. In every other case it reports Ok. The boolean setting
 * is read from the survey settings repository.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;
    using CommandParameters;
    using Extensions;
    using TordeRia;
    using TordeRia.Nfield;
    using Plugins;
    using Providers;
    using Repositories;

    [CommandDefinition("CheckGps")]
    public class CheckGpsCommand : CommandBase<CheckGpsCommandParameter>
    {
        #region Attributes

        private readonly ISurveySettingsRepository _surveySettingsRepository;
        private readonly ILocationProvider _locationProvider;
        private readonly IDialogPlugin _dialogPlugin;

        #endregion Attributes

        #region Constructor

        public CheckGpsCommand(ISurveySettingsRepository surveySettingsRepository, ILocationProvider locationProvider, IDialogPlugin dialogPlugin)
        {
            Ensure.ArgumentNotNull(surveySettingsRepository, "surveysRepository");
            Ensure.ArgumentNotNull(locationProvider, "locationProvider");
            Ensure.ArgumentNotNull(dialogPlugin, "dialogPlugin");

            _surveySettingsRepository = surveySettingsRepository;
            _locationProvider = locationProvider;
            _dialogPlugin = dialogPlugin;
        }

        #endregion Constructor

        #region Public methods

        protected override void Execute(CheckGpsCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            string surveyId = parameter.SurveyId;
            // All three conditions must hold to block. For example, tracking required, GPS present
            // and provider off gives Cancel. A device without GPS passes with Ok even when
            // tracking is required, and so does a survey that does not require tracking.
            if (IsGpsRequiredForSurvey(surveyId) && _locationProvider.IsGpsAvailable() && !_locationProvider.IsGpsProviderEnabled())
            {
                // The dialog receives the survey id, and Cancel tells the caller not to continue.
                _dialogPlugin.ShowGpsDisabledDialog(surveyId);
                onComplete.Invoke(CommandResult.Cancel);
            }
            else
            {
                onComplete.Invoke(CommandResult.Ok);
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Reads the SurveyLocationTracking setting as a bool from the settings stored for the
        /// given survey.
        /// </summary>
        private bool IsGpsRequiredForSurvey(string surveyId)
        {
            return _surveySettingsRepository
                .GetSurveySettings(surveyId)
                .GetSettingValue<bool>((string)SurveySettingDefinition.SurveyLocationTracking);
        }

        #endregion Private methods
    }
}
