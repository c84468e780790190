/*
 * Returns the appointments whose date falls in a range given by the caller, filtering the
 * repository's full appointment set in memory. Both bounds arrive as ISO 8601 strings and are
 * parsed before the query. The filtered list is logged by count and wrapped in a CommandResult,
 * and exceptions raised during the query are reported as a ServerError result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;

using TordeRia;
using TordeRia.Nfield;

using Serilog;
using TordeRia.Logging;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetAppointmentsForDateRange")]
    public class GetAppointmentsForDateRangeCommand : CommandBase<GetAppointmentsForDateRangeCommandParameter>
    {
        private readonly ILogger _logger;
        private readonly IAddressesRepository _addressesRepository;

        public GetAppointmentsForDateRangeCommand(ILogger logger, IAddressesRepository addressesRepository)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");

            _addressesRepository = addressesRepository;
            _logger = logger.ForContext(GetType());
        }

        protected override void Execute(GetAppointmentsForDateRangeCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");
            
            // Parsing sits outside the try block, so a malformed date string throws out of Execute
            // instead of producing a ServerError result.
            var appointmentDateFrom = DateTimeParser.FromIso8601(parameter.AppointmentDateFromUtc);
            var appointmentDateTo = DateTimeParser.FromIso8601(parameter.AppointmentDateToUtc);

            try
            {
                // The range is half-open: with bounds of 09:00 and 10:00 on the same day, an
                // appointment at 09:00 is included and one at 10:00 is not, so adjacent ranges
                // never return the same appointment twice.
                var appointments = _addressesRepository.AllAppointments
                    .Where(app => app.AppointmentDate >= appointmentDateFrom && app.AppointmentDate < appointmentDateTo)
                    .ToList();

                _logger.WithCustomProperty("AppointmentCount", appointments.Count).Debug("Getting appointments for date range");
                
                onComplete(new CommandResult<IEnumerable<AppointmentViewModel>>(appointments));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetAppointmentsForDateCommand exception");
                onComplete(new CommandResult(
                    new CommandStatus(CommandStatusCode.ServerError, ex.Message)));
            }
        }
    }
}
