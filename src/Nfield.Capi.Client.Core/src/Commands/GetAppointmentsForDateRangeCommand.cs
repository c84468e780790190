/*
 * Filters the repository's appointments to those whose date falls in a range given as two ISO 8601
 * strings. The matches are returned as an enumerable result through the completion callback, and
 * repository failures are logged and reported as an Error status.
 */
using System;
using System.Collections.Generic;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Nfield;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;
using System.Linq;

namespace Nfield.Capi.Client.Core.Commands
{
	[CommandDefinition("GetAppointmentsForDateRange")]
	public class GetAppointmentsForDateRangeCommand : CommandBase<GetAppointmentsForDateRangeCommandParameter>
	{
		private readonly ILogger _logger;
		private readonly IAddressesRepository _addressesRepository;

		public GetAppointmentsForDateRangeCommand(ILogger logger, IAddressesRepository addressesRepository)
		{	
			Ensure.ArgumentNotNull(logger, nameof(logger));
			Ensure.ArgumentNotNull(addressesRepository, nameof(addressesRepository));

			_addressesRepository = addressesRepository;
			_logger = logger.ForContext(GetType());
		}

		protected override void Execute(GetAppointmentsForDateRangeCommandParameter parameter, Action<CommandResult> onComplete)
		{
			Ensure.ArgumentNotNull(parameter, nameof(parameter));
			Ensure.ArgumentNotNull(onComplete, nameof(onComplete));

			// Both bounds are parsed before the try block. A malformed string therefore raises out
			// of Execute instead of becoming an Error result the way repository failures do.
			var appointmentDateFrom = DateTimeParser.FromIso8601(parameter.AppointmentDateFromUtc);
			var appointmentDateTo = DateTimeParser.FromIso8601(parameter.AppointmentDateToUtc);
			
			try
			{
				// The range is half-open: the start is included and the end excluded. For example,
				// with From at midnight Monday and To at midnight Tuesday, an appointment at 23:59
				// Monday is kept but one at exactly midnight Tuesday is dropped. Equal bounds
				// yield an empty list.
				var appointments = _addressesRepository.AllAppointments
					.Where(app => app.AppointmentDate >= appointmentDateFrom && app.AppointmentDate < appointmentDateTo)
					.ToList();

				_logger
					.WithCustomProperty("AppointmentCount", appointments.Count)
					.Debug("Getting appointments for date range");

				onComplete(new CommandResult<IEnumerable<AppointmentViewModel>>(appointments));
			}
			catch(Exception e)
			{
				_logger.Error(e, "GetAppointmentsForDateCommand exception");
				onComplete(new CommandResult(new CommandStatus(CommandStatusCode.Error, e.Message)));
			}
		}
	}
}
