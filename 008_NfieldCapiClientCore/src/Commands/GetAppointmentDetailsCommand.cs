/*
 * Fetches the appointment details of one address, identified by address, sampling point and survey
 * id, and returns them as an AppointmentViewModel in a CommandResult. The three ids are passed
 * straight to the address repository and logged. Any exception is logged and turned into a
 * ServerError result carrying its message.
 */
using System;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetAppointmentDetails")]
    public class GetAppointmentDetailsCommand : CommandBase<GetAppointmentDetailsCommandParameter>
    {
        private readonly ILogger _logger;
        private readonly IAddressesRepository _addressesRepository;

        public GetAppointmentDetailsCommand(ILogger logger, IAddressesRepository addressesRepository)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");

            _addressesRepository = addressesRepository;
            _logger = logger.ForContext(GetType());
        }

        protected override void Execute(GetAppointmentDetailsCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {
                var addressId = parameter.AddressId;
                var samplingPointId = parameter.SamplingPointId;
                var surveyId = parameter.SurveyId;

                // The repository's result is not checked for null; whatever it returns is wrapped
                // as is.
                var addressDetails = _addressesRepository.GetAppointmentDetails(addressId, samplingPointId, surveyId);

                _logger
                    .WithCustomProperty("SurveyId", surveyId)
                    .WithCustomProperty("AddressId", addressId)
                    .WithCustomProperty("SamplingPointId", samplingPointId)
                    .Debug("Received appointment details for address from repository");

                onComplete(new CommandResult<AppointmentViewModel>(addressDetails));
            }
            catch (Exception ex)
            {
                // Errors are reported through onComplete rather than thrown, so the caller must
                // inspect the status code to tell a failure from a result.
                _logger.Error(ex, "GetAddressCommand exception");
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.ServerError, ex.Message)));
            }
        }
    }
}
