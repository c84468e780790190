/*
 * Handles the CreateAppointment command. It loads an existing address, sets the appointment start
 * and end from ISO 8601 strings together with their local-time string forms, saves the address,
 * then stores address paradata and signs the address's interview result. Success is reported as
 * Ok, and exceptions inside the try become an Error result through onComplete.
 */
using TordeRia;
using TordeRia.Nfield;
using TordeRia.Logging;
using TordeRia.Utilities;
using Serilog;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Repositories;
using System;

namespace Nfield.Capi.Client.Core.Commands
{
    /// <summary>
    /// Registered as a synchronous command under the name CreateAppointment.
    /// </summary>
    [CommandDefinition("CreateAppointment", false)]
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

        /// <summary>
        /// Null arguments throw before the try, so they are not reported through onComplete.
        /// </summary>
        protected override void Execute(CreateAppointmentCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {
                // The address must already exist; the three ids from the parameter identify it.
                var address = _addressesRepository.GetAddress(parameter.AddressId, parameter.SamplingPointId, parameter.SurveyId);

                // The parsed value and its ToLocalTimeString form are both kept on the address,
                // one set for the start and one for the end.
                var appointmentDate = DateTimeParser.FromIso8601(parameter.AppointmentDate);
                var localAppointmentDate = appointmentDate.ToLocalTimeString();
                address.AppointmentDate = appointmentDate;
                address.LocalAppointmentDate = localAppointmentDate;

                var appointmentEndDate = DateTimeParser.FromIso8601(parameter.AppointmentEndDate);
                var localAppointmentEndDate = appointmentEndDate.ToLocalTimeString();
                address.AppointmentEndDate = appointmentEndDate;
                address.LocalAppointmentEndDate = localAppointmentEndDate;
                // Both dates are set before a single UpdateAddress call, so this command saves
                // start and end together.
                _addressesRepository.UpdateAddress(address);

                // The result is found by address ids, and a null result makes the access below
                // throw inside the try.
                var result = _interviewResults.FindResultByAddressId(parameter.AddressId, parameter.SamplingPointId, parameter.SurveyId);
               
                _cmdletInvoker.StoreAddressParaData(parameter.AddressId, parameter.SamplingPointId, parameter.SurveyId);

                // Signing uses SurveyId from the found result, not from the parameter.
                _cmdletInvoker.SignInterviewResult(result.SurveyId, result.InterviewId);

                _logger.WithCustomProperty("AddressId", parameter.AddressId).Debug("A new appointment added for address");

                onComplete(CommandResult.Ok);
            }
            catch (Exception ex)
            {
                // Parse, lookup and storage failures all end here as an Error result carrying the
                // exception message.
                _logger.Error(ex, "CreateAppointmentCommand exception");
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.Error, ex.Message)));
            }
        }
    }
}
