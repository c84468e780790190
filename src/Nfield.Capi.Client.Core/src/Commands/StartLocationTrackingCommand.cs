/*
 * Starts location capture for a survey as an asynchronous command that, according to its
 * definition attribute, may run during synchronization. The survey id and AutoStop flag are passed
 * straight to the location capture service. Success is reported only after the capture has
 * started. Exceptions are logged and returned as an error result rather than rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.Localization;
using TordeRia;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    // start location tracking command
    [CommandDefinition("StartLocationTracking", runAsync: true, allowRunDuringSynchronization: true)]
    public class StartLocationTrackingCommand : CommandBaseAsync<StartLocationTrackingCommandParameters>
    {
        private readonly ILogger _logger;
        private readonly ISurveyLocationCapture _surveyLocationCapture;

        

        public StartLocationTrackingCommand(
            ISurveyLocationCapture surveyLocationCapture,
             ILogger logger
            )
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(surveyLocationCapture, nameof(surveyLocationCapture));

            // Tags the logger with the concrete command type, so each log entry shows which
            // command wrote it.
            _logger = logger.ForContext(GetType());

            _surveyLocationCapture = surveyLocationCapture;
        }

        protected override async Task ExecuteAsync(StartLocationTrackingCommandParameters parameter, Action<CommandResult> onComplete, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(parameter, nameof(parameter));
            Ensure.ArgumentNotNull(onComplete, nameof(onComplete));

            Unused.Parameter(cancellationToken);

            try
            {
                _logger.Debug("Starting location tracking");

                // If this call throws, the success callback below is never reached, and control
                // goes to the catch block instead.
                await _surveyLocationCapture.StartLocationCaptureAsync(parameter.SurveyId, parameter.AutoStop).ConfigureAwait(false);
                onComplete(new CommandResult(CommandStatus.OkStatus));
            }
            catch (Exception e)
            {
                _logger.Error(e, "StartLocationTrackingCommand exception");
                // The exception message becomes the error text the caller sees in the result.
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.Error, e.Message)));
            }
        }
    }
}
