/*
 * Starts location tracking with the auto-stop flag and required accuracy given in the parameter.
 * It reports Ok on success. Any exception from the tracker is logged and reported as ServerError
 * with the exception message, so each call ends in a single result instead of throwing.
 */
namespace Nfield.Capi.Client.Core.Commands
{
    using System;

    using Nfield.Capi.Client.Core.Commands.Cmdlets;

    using TordeRia;

    using Serilog;

    [CommandDefinition("StartLocationTracking")]
    public class StartLocationTrackingCommand : CommandBase<StartLocationTrackingCommandParameters>
    {
        private readonly ILogger _logger;

        private readonly ICapiLocationTracker _locationTracker;

        public StartLocationTrackingCommand(ICapiLocationTracker locationTracker, ILogger logger)
        {
            Ensure.ArgumentNotNull(locationTracker, "locationTracker");
            Ensure.ArgumentNotNull(logger, "logger");

            _logger = logger.ForContext(this.GetType());
            _locationTracker = locationTracker;
        }

        protected override void Execute(StartLocationTrackingCommandParameters parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");
			
            try
            {
                _logger.Debug("Starting location tracking");
                // Both values are passed straight to the tracker; this command does not check or
                // limit the accuracy value.
                _locationTracker.StartLocationTracking(parameter.AutoStop, parameter.RequiredAccuracy);
                onComplete(new CommandResult(CommandStatus.OkStatus));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "StartLocationTrackingCommand exception");
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.ServerError, ex.Message)));
            }
        }
    }
}
