/*
 * Asynchronously asks the location manager for the last known location and returns its paradata
 * JSON form as the command result. Failures, including those raised by the await, are logged and
 * reported as an Error status.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("GetLastLocationInfo", true)]
	public class GetLastLocationInfoCommand : CommandWithoutParametersBaseAsync
	{
		private readonly ILogger _logger;
		private readonly ILocationManager _locationManager;

		public GetLastLocationInfoCommand(ILocationManager locationManager, ILogger logger)
		{
			Ensure.ArgumentNotNull(locationManager, nameof(locationManager));
			Ensure.ArgumentNotNull(logger, nameof(logger));

			_logger = logger.ForContext(GetType());

			_locationManager = locationManager;
		}

		protected override async Task ExecuteAsync(Action<CommandResult> onComplete, CancellationToken cancellationToken)
		{
			Ensure.ArgumentNotNull(onComplete, nameof(onComplete));
			// The cancellation token is not passed on, so cancelling does not stop the location
			// request.
			Unused.Parameter(cancellationToken);

			try
			{
				ILocationInfo locationInfo = null;
				// ConfigureAwait(false) means the code after the await, including onComplete, may
				// run on a thread-pool thread rather than the caller's context.
				locationInfo = await _locationManager.GetLastLocationAsync().ConfigureAwait(false);
				onComplete(new CommandResult<Newtonsoft.Json.Linq.JObject>(locationInfo.GetParaDataLocation()));
			}
			catch (System.Exception e)
			{
				_logger.Error(e, nameof(GetLastLocationInfoCommand) + " exception");
				onComplete(new CommandResult(new CommandStatus(CommandStatusCode.Error, e.Message)));
			}
		}
	}
}
