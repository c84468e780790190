/*
 * Handles the CreateContact command: it records one contact attempt at an address and applies its
 * effects to the interview result and the address. It builds a Contact from the parameter, the
 * current interviewer and the location returned when location tracking stops. It stores the
 * contact and moves the address's last contact date to the contact's start. The response code
 * decides whether the contact is final, which sets the interview result's intermediate flag and
 * may replace its reason. Any appointment on the address is then cleared, paradata is stored and
 * the result is signed; failures are reported as ServerError.
 */
using System;
using Nfield.Capi.Client.Core.ClientData;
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
    [CommandDefinition("CreateContact")]
    public class CreateContactCommand : CommandBase<CreateContactCommandParameter>
    {
        private readonly ILogger _logger;
        private readonly IContactsRepository _contactsRepository;
        private readonly ICapiLocationTracker _locationTracker;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly ISurveyResponseCodesRepository _surveyResponseCodesRepository;
        private readonly IAddressesRepository _addressesRepository;
        private readonly ICmdletInvoker _cmdletInvoker;

        public CreateContactCommand(ILogger logger, IContactsRepository contactsRepository, ICapiLocationTracker locationTracker, IInterviewResultsRepository interviewResultsRepository, ISurveyResponseCodesRepository surveyResponseCodesRepository, IAddressesRepository addressesRepository, ICmdletInvoker cmdletInvoker)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(contactsRepository, "contactsRepository");
            Ensure.ArgumentNotNull(locationTracker, "locationTracker");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            Ensure.ArgumentNotNull(surveyResponseCodesRepository, "surveyResponseCodesRepository");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");

            _logger = logger.ForContext(GetType());
            _contactsRepository = contactsRepository;
            _locationTracker = locationTracker;
            _interviewResultsRepository = interviewResultsRepository;
            _surveyResponseCodesRepository = surveyResponseCodesRepository;
            _addressesRepository = addressesRepository;
            _cmdletInvoker = cmdletInvoker;
        }

        protected override void Execute(CreateContactCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {
                // Fetched first because its SurveyId is used both for the response-code lookup and
                // for the signing below.
                var interviewResult = _interviewResultsRepository.FindResultByAddressId(parameter.AddressId, parameter.SamplingPointId, parameter.SurveyId);

                var surveyId = interviewResult.SurveyId;
                // One UtcNow value is used for both the end date and its local string, so the two
                // always match.
                var now = DateTime.UtcNow;
                var startDate = DateTimeParser.FromIso8601(parameter.StartContactDate);
                var startDateLocalString = startDate.ToLocalTimeString();
                var endDateLocalString = now.ToLocalTimeString();

                // EndContactDate and its local string are set only when SetEndContactDate is true;
                // otherwise both stay null. IsFinal comes from IsResponseCodeDefinite.
                // StopLocationTracking is called while the contact is built, so tracking ends here
                // and its return value becomes the start location.
                var contact = new Contact
                {
                    AddressId = parameter.AddressId,
                    SamplingPointId = parameter.SamplingPointId,
                    SurveyId = parameter.SurveyId,
                    InterviewerId = CurrentUser.Current.InterviewerId,
                    StartContactDate = startDate,
                    LocalStartContactDate = startDateLocalString,
                    ResponseCode = parameter.ResponseCode,
                    IsFinal = IsResponseCodeDefinite(surveyId, parameter.ResponseCode),
                    EndContactDate = parameter.SetEndContactDate ? now : (DateTime?)null,
                    LocalEndContactDate = parameter.SetEndContactDate ? endDateLocalString : null,
                    StartContactLocation = _locationTracker.StopLocationTracking()
                };
                _contactsRepository.StoreContact(contact, true);

                // The last contact date is set to the contact's start, not its end.
                _addressesRepository.UpdateLastContactDate(contact.AddressId, contact.SamplingPointId, contact.SurveyId, contact.StartContactDate);

                // For example, a code that the survey marks definite gives IsFinal true, so
                // IsIntermediate becomes false and the final-state line is logged. A null code
                // leaves the result intermediate.
                interviewResult.IsIntermediate = !contact.IsFinal;

                if (!interviewResult.IsIntermediate)
                {
                    _logger.WithCustomProperty("SurveyId", interviewResult.SurveyId).WithCustomProperty("InterviewId", interviewResult.InterviewId).Verbose("Interview marked as final.");
                }

                // Update interview result reason from response code
                if (parameter.ResponseCode.HasValue)
                {
                    // Without a response code, the result keeps its previous Reason.
                    interviewResult.Reason = parameter.ResponseCode.Value;
                }

                _interviewResultsRepository.UpdateResult(interviewResult);

                var address = _addressesRepository.GetAddress(contact.AddressId, contact.SamplingPointId, contact.SurveyId);
                // Only AppointmentDate is tested, but all four appointment fields are cleared
                // together, so a recorded contact leaves no pending appointment. The address is
                // written only when something changed.
                if (address.AppointmentDate != null)
                {
                    address.AppointmentDate = null;
                    address.LocalAppointmentDate = null;
                    address.AppointmentEndDate = null;
                    address.LocalAppointmentEndDate = null;

                    _addressesRepository.UpdateAddress(address);
                }

                // store paradata assignment and interview signing
                _cmdletInvoker.StoreAddressParaData(parameter.AddressId, parameter.SamplingPointId, parameter.SurveyId);
                // Signs with the SurveyId taken from the interview result, not the one in the
                // parameter.
                _cmdletInvoker.SignInterviewResult(surveyId, interviewResult.InterviewId);

                _logger.WithCustomProperty("AddressId", contact.AddressId).Debug("Added contact with for address");
                
                onComplete(new CommandResult(CommandStatus.OkStatus));
            }
            catch (Exception e)
            {
                _logger.Error(e, "CreateContactCommand exception");
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.ServerError, e.Message)));
            }
        }

        /// <summary>
        /// Returns false unless the survey has this response code and explicitly marks it as
        /// definite. A null input, a code the survey does not have, or an IsDefinite of null all
        /// give false.
        /// </summary>
        private bool IsResponseCodeDefinite(string surveyId, int? responseCode)
        {
            if (responseCode == null)
            {
                return false;
            }

            var code = _surveyResponseCodesRepository.GetSingleResponseCodeForSurvey(surveyId, responseCode.Value);
            if (code == null || code.IsDefinite == null)
            {
                return false;
            }

            return code.IsDefinite.Value;
        }
    }
}
