/*
 * Handles the CreateAppointment command. It loads an existing address, sets its appointment start
 * and end from ISO 8601 text in the parameter and saves the address. It then stores address
 * paradata and signs the address's interview result. Each date is kept twice: as the parsed
 * DateTime and as a local-time string from ToLocalTimeString. Success reports the shared Ok
 * result, and any exception, including a date that fails to parse, is reported as ServerError with
 * its message.
 */
using System;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using TordeRia.Nfield;
using TordeRia.Utilities;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("CreateAppointment")]
    public class CreateAppointmentCommand : CommandBase<CreateAppointmentCommandParameter>
    {
        private readonly ILogger _logger;
        private readonly IAddressesRepository _addressesRepository;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IInterviewResultsRepository _interviewResults;
        
        public CreateAppointmentCommand(ILogger logger, IAddressesRepository addressesRepository, ICmdletInvoker cmdletInvoker, IInterviewResultsRepository interviewResults)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(interviewResults, "interviewResults");

            _addressesRepository = addressesRepository;
            _cmdletInvoker = cmdletInvoker;
            _interviewResults = interviewResults;
            _logger = logger.ForContext(GetType());
        }

        protected override void Execute(CreateAppointmentCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {
                // The address is loaded first so that the update below writes its other fields
                // back unchanged.
                var address = _addressesRepository.GetAddress(parameter.AddressId, parameter.SamplingPointId, parameter.SurveyId);

                // Both dates are parsed before UpdateAddress, so if either fails to parse, the
                // stored address is left as it was.
                var appointmentStartDate = DateTimeParser.FromIso8601(parameter.AppointmentDate);
                var appointmentStartDateLocalString = appointmentStartDate.ToLocalTimeString();
                address.AppointmentDate = appointmentStartDate;
                address.LocalAppointmentDate = appointmentStartDateLocalString;

                var appointmentEndDate = DateTimeParser.FromIso8601(parameter.AppointmentEndDate);
                var appointmentEndDateLocalString = appointmentEndDate.ToLocalTimeString();
                address.AppointmentEndDate = appointmentEndDate;
                address.LocalAppointmentEndDate = appointmentEndDateLocalString;

                // update address
                _addressesRepository.UpdateAddress(address);
                
                // Looked up after the address update; its SurveyId and InterviewId pick the result
                // that gets signed.
                var interviewResult = _interviewResults.FindResultByAddressId(parameter.AddressId, parameter.SamplingPointId, parameter.SurveyId);

                // store paradata assignment and interview signing
                _cmdletInvoker.StoreAddressParaData(parameter.AddressId, parameter.SamplingPointId, parameter.SurveyId);
                _cmdletInvoker.SignInterviewResult(interviewResult.SurveyId, interviewResult.InterviewId);

                _logger.WithCustomProperty("AddressId", parameter.AddressId).Debug("A new appointment added for address");

                // No payload is returned; the appointment is reported with the shared Ok result.
                onComplete(CommandResult.Ok);
            }
            catch (Exception e)
            {
                _logger.Error(e, "CreateAppointmentCommand exception");
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.ServerError, e.Message)));
            }
        }
    }
}
