/*
 * Returns every appointment known to the address repository, unfiltered, as an enumerable of
 * AppointmentViewModel in a CommandResult. AllAppointments is copied into a list once, so the same
 * items are counted for the log and handed to the caller. An exception at any step is logged and
 * returned as a ServerError result with its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using Serilog;
using TordeRia.Logging;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetAppointmentList")]
    public class GetAppointmentListCommand : CommandWithoutParametersBase
    {
        private readonly ILogger _logger;
        private readonly IAddressesRepository _addressesRepository;

        public GetAppointmentListCommand(ILogger logger, IAddressesRepository addressesRepository)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");

            _addressesRepository = addressesRepository;
            _logger = logger.ForContext(GetType());
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {
                // Copying here means the repository is enumerated inside the try block, so
                // failures during enumeration are caught.
                var appointments = _addressesRepository.AllAppointments.ToList();
               
                _logger.WithCustomProperty("AppointmentCount", appointments.Count).Debug("Getting appointments");
               
                onComplete(new CommandResult<IEnumerable<AppointmentViewModel>>(appointments));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetAppointmentListCommand exception");
                onComplete(new CommandResult(
                    new CommandStatus(CommandStatusCode.ServerError, ex.Message)));
            }
        }
    }
}
