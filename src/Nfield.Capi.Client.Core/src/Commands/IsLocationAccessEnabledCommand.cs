/*
 * Decides whether a survey may proceed given the device's location access. When the survey's
 * location-validation setting is on and location services are off, a dialog is shown and the
 * result is false; otherwise the result is true. Exceptions, including those from reading the
 * survey settings, are logged and reported as an Error result.
 */
using TordeRia;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("IsLocationAccessEnabled")]
	public class IsLocationAccessEnabledCommand : CommandBase<IsLocationAccessEnabledCommandParameter>
	{
		private readonly ISurveySettingsRepository _surveySettingsRepository;
		private readonly ILocationManager _locationManager;
		private readonly IDialogPlugin _dialogPlugin;
		private readonly ILogger _logger;

		public IsLocationAccessEnabledCommand(ISurveySettingsRepository surveySettingsRepository, ILocationManager locationManager, IDialogPlugin dialogPlugin, ILogger logger)
		{
			Ensure.ArgumentNotNull(surveySettingsRepository, "surveySettingsRepository");
			Ensure.ArgumentNotNull(locationManager, "locationManager");
			Ensure.ArgumentNotNull(dialogPlugin, "dialogPlugin");
			Ensure.ArgumentNotNull(logger, "logger");

			_surveySettingsRepository = surveySettingsRepository;
			_locationManager = locationManager;
			_dialogPlugin = dialogPlugin;
			_logger = logger.ForContext(GetType());
		}

		protected override void Execute(IsLocationAccessEnabledCommandParameter parameter, System.Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(parameter, "parameter");
			Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {
				var surveyId = parameter.SurveyId;

				// A pre-built false result, used only by the early return when location is
				// disabled.
				var result = new CommandResult<bool>(false);

				// Example: validation on and location off shows the dialog and returns false.
				// Validation off returns true without querying the location manager. Validation on
				// and location on returns true.
				if (IsLocationValidationRequiredForSurvey(surveyId))
				{
					if (!_locationManager.IsLocationEnabled())
					{
						// The dialog is shown before onComplete, and the return that follows keeps
						// the method from also sending the true result.
						_dialogPlugin.ShowLocationAccessDisabledDialog();
						onComplete.Invoke(result);
						return;
					}
				}

				result = new CommandResult<bool>(true);
				onComplete.Invoke(result);
            }
            catch (System.Exception ex)
            {
				_logger.Error(ex, "IsLocationAccessEnabledCommand exception");
                onComplete.Invoke(new CommandResult(new CommandStatus(CommandStatusCode.Error, ex.Message)));
            }
		}

		/// <summary>
		/// Reads the survey's SurveyLocationValidation setting as a bool; whatever GetSettingValue
		/// yields for an unset value decides the default.
		/// </summary>
		private bool IsLocationValidationRequiredForSurvey(string surveyId)
		{
			var settings = _surveySettingsRepository.GetSurveySettings(surveyId);
			return settings.GetSettingValue<bool>(TordeRia.Nfield.SurveySettingDefinition.SurveyLocationValidation);
		}
	}
}
