/*
 * Stops location tracking and returns the location from the tracker as a JObject payload; any
 * exception is logged and reported as ServerError.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;

    using TordeRia;

    using Serilog;

    [CommandDefinition("StopLocationTracking")]
    public class StopLocationTrackingCommand : CommandWithoutParametersBase
    {
        private readonly ILogger _logger;

        private readonly ICapiLocationTracker _locationTracker;

        public StopLocationTrackingCommand(ICapiLocationTracker locationTracker, ILogger logger)
        {
            Ensure.ArgumentNotNull(locationTracker, "locationTracker");
            Ensure.ArgumentNotNull(logger, "logger");

            _logger = logger.ForContext(this.GetType());
            _locationTracker = locationTracker;
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
			Ensure.ArgumentNotNull(onComplete, "onComplete");
			
            try
            {
                // Stopping the tracker is also what supplies the location, so a separate read is
                // not needed.
                var location = _locationTracker.StopLocationTracking();

                // The JObject from the tracker is passed to the result unchanged.
                onComplete(new CommandResult<Newtonsoft.Json.Linq.JObject>(location));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "StopLocationTrackingCommand exception");
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.ServerError, ex.Message)));
            }
        }
    }
}
