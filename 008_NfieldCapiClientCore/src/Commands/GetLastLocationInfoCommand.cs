/*
 * Hands the caller the location tracker's most recent location paradata as a JSON object wrapped
 * in a CommandResult. The command takes no parameters. The tracker property is read inside the try
 * block, so an exception there is logged and returned as a ServerError result with its message.
 */
using System;
using TordeRia;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetLastLocationInfo")]
    public class GetLastLocationInfoCommand : CommandWithoutParametersBase
    {
        private readonly ILogger _logger;
        private readonly ICapiLocationTracker _locationTracker;

        public GetLastLocationInfoCommand(ICapiLocationTracker locationTracker, ILogger logger)
        {
            Ensure.ArgumentNotNull(locationTracker, "locationTracker");
            Ensure.ArgumentNotNull(logger, "logger");

            _logger = logger.ForContext(GetType());
            _locationTracker = locationTracker;
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {
                // The JObject is passed on exactly as the tracker returns it, with no null check.
                onComplete(new CommandResult<Newtonsoft.Json.Linq.JObject>(_locationTracker.LastLocationParaData));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "StopLocationTrackingCommand exception");
                onComplete(new CommandResult(
                    new CommandStatus(CommandStatusCode.ServerError, ex.Message)));
            }
        }
    }
}
