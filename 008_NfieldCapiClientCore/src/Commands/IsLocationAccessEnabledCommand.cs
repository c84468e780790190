/*
 * Reports whether location access is available for a survey that asks for it. Execute reads the
 * survey's location-validation setting through IsLocationValidationRequiredForSurvey. It shows the
 * location-disabled dialog and reports false only when that setting is true and both the network
 * and GPS providers are off. Every other combination reports true. An exception from the
 * repository, the providers or the dialog is logged and turned into a ServerError result carrying
 * the exception message, so it does not propagate to the caller.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;

    using Nfield.Capi.Client.Core.CommandParameters;
    using Nfield.Capi.Client.Core.Plugins;
    using Nfield.Capi.Client.Core.Providers;
    using Nfield.Capi.Client.Core.Repositories;

    using TordeRia;

    using Serilog;

    using SurveySettingDefinition = TordeRia.Nfield.SurveySettingDefinition;
    using Nfield.Capi.Client.Core.Extensions;

    [CommandDefinition("IsLocationAccessEnabled")]
    public class IsLocationAccessEnabledCommand : CommandBase<IsLocationAccessEnabledCommandParameter>
    {
        private readonly ISurveySettingsRepository _surveySettingsRepository;

        private readonly ILocationProvider _locationProvider;
        
        private readonly IDialogPlugin _dialogPlugin;

        private readonly ILogger _logger;

        public IsLocationAccessEnabledCommand(ISurveySettingsRepository surveySettingsRepository, ILocationProvider locationProvider, IDialogPlugin dialogPlugin, ILogger logger)
        {
            Ensure.ArgumentNotNull(surveySettingsRepository, "surveysRepository");
            Ensure.ArgumentNotNull(locationProvider, "locationProvider");
            Ensure.ArgumentNotNull(dialogPlugin, "dialogPlugin");
            Ensure.ArgumentNotNull(logger, "logger");

            _surveySettingsRepository = surveySettingsRepository;
            _locationProvider = locationProvider;
            _dialogPlugin = dialogPlugin;
            // The logger is scoped to the concrete command type, so its entries are tagged with
            // this class.
            _logger = logger.ForContext(GetType());
        }

        protected override void Execute(IsLocationAccessEnabledCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {
                var surveyId = parameter.SurveyId;
                // The false result is built up front and is sent only from the early-return branch
                // below.
                var result = new CommandResult<bool>(false);

                // Because && short-circuits, the provider state is queried only when the survey
                // requires validation. For example, with validation on, network off and GPS on,
                // the inner OR is true, the condition is false, and the command reports true.
                if (IsLocationValidationRequiredForSurvey(surveyId) && !(_locationProvider.IsNetworkProviderEnabled() || _locationProvider.IsGpsProviderEnabled()))
                {                    
                     _dialogPlugin.ShowLocationAccessDisabledDialog();
                     onComplete(result);
                     // Returning here stops onComplete from being called a second time with the
                     // true result.
                     return;
                }

                result = new CommandResult<bool>(true);
                onComplete(result);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "IsLocationAccessEnabledCommand exception");
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.ServerError, ex.Message)));
            }
        }

        /// <summary>
        /// Reads the survey's settings and takes the location-validation entry as a bool; true
        /// means the survey needs a working location provider.
        /// </summary>
        private bool IsLocationValidationRequiredForSurvey(string surveyId)
        {
            var surveySettings = _surveySettingsRepository.GetSurveySettings(surveyId);
            return surveySettings.GetSettingValue<bool>(SurveySettingDefinition.SurveyLocationValidation);
        }
    }
}
