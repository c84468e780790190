/*
 * Stops location capture for a survey synchronously and returns the coordinates gathered by the
 * capture service as a JSON object in the command result. An exception thrown while stopping is
 * logged and turned into an error result that carries the exception message. A failed stop
 * therefore still ends in a single completion callback.
 */
using System;
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.Localization;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    // stop location tracking command
	[CommandDefinition("StopLocationTracking")]
	public class StopLocationTrackingCommand : CommandBase<StopLocationTrackingCommandParameters>
	{
        private readonly ILogger _logger;
        private readonly ISurveyLocationCapture _surveyLocationCapture;

        public StopLocationTrackingCommand(ISurveyLocationCapture surveyLocationCapture,
            ILogger logger)
        {
            Ensure.ArgumentNotNull(surveyLocationCapture, nameof(surveyLocationCapture));
            Ensure.ArgumentNotNull(logger, nameof(logger));

            _logger = logger.ForContext(GetType());

            _surveyLocationCapture = surveyLocationCapture;
        }

        protected override void Execute(StopLocationTrackingCommandParameters parameter, Action<CommandResult> onComplete)
		{
            Ensure.ArgumentNotNull(onComplete, nameof(onComplete));
            Ensure.ArgumentNotNull(parameter,nameof(parameter));

            try
            {
                // The parameter must pass the null check above before this line, because SurveyId
                // is read from it here.
                JObject listOfCoordinates = _surveyLocationCapture.StopLocationCapture(parameter.SurveyId);
                // Success returns a typed CommandResult<JObject> holding the coordinates, while
                // the error path returns a plain CommandResult with no payload.
                onComplete(new CommandResult<JObject>(listOfCoordinates));
            }
            catch (Exception e)
            {
                _logger.Error(e, "StopLocationTrackingCommand exception");
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.Error, e.Message)));
            }
        }

		
	}
}
