/*
 * Records an appointment on an address and then signs that address's interview result. Execute
 * loads the address by its address, sampling point and survey ids. It writes the appointment start
 * and end onto the address, both as UTC values and as strings in the current culture, and saves it
 * through the addresses repository. It then finds the interview result for the same address and
 * asks the cmdlet invoker to store the address's para data and to sign that result, in that order.
 * Any exception on this path is logged and becomes a false return, so callers see only success or
 * failure.
 */
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;
using System;
using System.Globalization;

namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Bound as a singleton, so one instance and its injected collaborators serve every caller;
    /// Execute keeps no state between calls.
    /// </summary>
    [Binding(typeof(ICreateAppointmentFunction), Behavior = BindingBehavior.Singleton)]
    public class CreateAppointmentFunction : ICreateAppointmentFunction
    {
        private readonly ILogger _logger;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly IAddressesRepository _addressesRepository;
        private readonly ICmdletInvoker _cmdletInvoker;

        public CreateAppointmentFunction(ILogger logger, IAddressesRepository addressesRepository,
            ICmdletInvoker cmdletInvoker, IInterviewResultsRepository interviewResultsRepository)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");

            // ForContext tags every entry this class writes with its own type, so its log lines
            // can be filtered apart from others.
            _logger = logger.ForContext(this.GetType());
            _addressesRepository = addressesRepository;
            _cmdletInvoker = cmdletInvoker;
            _interviewResultsRepository = interviewResultsRepository;
        }

        public bool Execute(AppointmentItem appointment)
        {
            Ensure.ArgumentNotNull(appointment, "appointment");
            _logger.Debug("Execute CreateAppointmentFunction");
            try
            {
                var address = _addressesRepository.GetAddress(appointment.AddressId, appointment.SamplingPointId, appointment.SurveyId);
                // Start and end are each kept twice: as a UTC value and as a string in the current
                // culture, whose format follows the device's culture settings.
                address.AppointmentDate = appointment.AppointmentDate.ToUniversalTime();
                address.LocalAppointmentDate = appointment.AppointmentDate.ToString(CultureInfo.CurrentCulture);
                address.AppointmentEndDate = appointment.AppointmentEndDate.ToUniversalTime();
                address.LocalAppointmentEndDate = appointment.AppointmentEndDate.ToString(CultureInfo.CurrentCulture);
                _addressesRepository.UpdateAddress(address);
                var result = _interviewResultsRepository.FindResultByAddressId(appointment.AddressId, appointment.SamplingPointId, appointment.SurveyId);
                _cmdletInvoker.StoreAddressParaData(appointment.AddressId, appointment.SamplingPointId, appointment.SurveyId);
                // Signing uses the survey and interview ids of the found result, not those of the
                // appointment. A throw here or in any earlier step returns false, but steps
                // already done, such as the saved address, are not undone.
                _cmdletInvoker.SignInterviewResult(result.SurveyId, result.InterviewId);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error($"Appointment couldn't be created {appointment}", ex.Message);
                return false;
            }
        }
    }
}
