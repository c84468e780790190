/*
 * Returns every appointment the addresses repository holds, with no filtering, as an enumerable
 * AppointmentViewModel result. Errors are logged and turned into an Error status passed to the
 * completion callback.
 */
using System;
using System.Collections.Generic;
using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;
using System.Linq;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("GetAppointmentList")]
	public class GetAppointmentListCommand : CommandWithoutParametersBase
	{
		private readonly ILogger _logger;
		private readonly IAddressesRepository _addressesRepository;

		public GetAppointmentListCommand(ILogger logger, IAddressesRepository addressesRepository)
		{	
			Ensure.ArgumentNotNull(logger, nameof(logger));
			Ensure.ArgumentNotNull(addressesRepository, nameof(addressesRepository));

			_addressesRepository = addressesRepository;
			_logger = logger.ForContext(GetType());
		}

		protected override void Execute(Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(onComplete, nameof(onComplete));

			try
			{
				// ToList runs the repository's enumeration here, inside the try, so its failures
				// are caught. It also gives the Count that is logged, and the callback receives
				// this materialized list.
				var appointments = _addressesRepository.AllAppointments.ToList();

				_logger
					.WithCustomProperty("AppointmentCount", appointments.Count)
					.Debug("Getting appointments");

				onComplete(new CommandResult<IEnumerable<AppointmentViewModel>>(appointments));
			}
			catch(Exception e)
			{
				_logger.Error(e, nameof(GetAppointmentListCommand) + " exception");
				onComplete(new CommandResult(new CommandStatus(CommandStatusCode.Error, e.Message)));
			}
		}
	}
}
