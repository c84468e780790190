/*
 * Records one contact attempt for an address and carries its outcome into the interview result,
 * the address and the signed result data. Execute first looks up the interview result for the
 * address, because its SurveyId feeds the definiteness check. It then stores the contact and
 * stamps the address's last contact date. Next it updates the result's intermediate flag and
 * reason and clears any stored appointment. Finally it stores address paradata and signs the
 * result. Any failure in that sequence is logged and reported through onComplete as an error
 * status, and the steps that ran before it stay written.
 */
using System;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.Localization;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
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
        private readonly ISurveyLocationCapture _surveyLocationCapture;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly IResponseCodeManager _responseCodeManager;
        private readonly IAddressesRepository _addressesRepository;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ICurrentUser _currentUser;

        /// <summary>
        /// Every dependency is required, and the logger is narrowed to this command's type for
        /// every entry it writes.
        /// </summary>
        public CreateContactCommand(ILogger logger, IContactsRepository contactsRepository, ISurveyLocationCapture surveyLocationCapture, IInterviewResultsRepository interviewResultsRepository, IResponseCodeManager responseCodeManager, IAddressesRepository addressesRepository, ICmdletInvoker cmdletInvoker, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(contactsRepository, "contactsRepository");
            Ensure.ArgumentNotNull(surveyLocationCapture, "surveyLocationCapture");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            Ensure.ArgumentNotNull(responseCodeManager, "responseCodeManager");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(currentUser, "currentUser");

            _logger = logger.ForContext(this.GetType());
            _contactsRepository = contactsRepository;
            _surveyLocationCapture = surveyLocationCapture;
            _interviewResultsRepository = interviewResultsRepository;
            _responseCodeManager = responseCodeManager;
            _addressesRepository = addressesRepository;
            _cmdletInvoker = cmdletInvoker;
            _currentUser = currentUser;
        }

        protected override void Execute(CreateContactCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            try
            {
                // The result must exist for this address, because a null here throws on the next
                // line and ends in the error branch. Its SurveyId, not the parameter's, is what
                // the definiteness check and the signing use.
                var result = _interviewResultsRepository.FindResultByAddressId(parameter.AddressId, parameter.SamplingPointId, parameter.SurveyId);
                var surveyId = result.SurveyId;

                var now = DateTime.UtcNow;
                // The start date arrives as an ISO 8601 string, while the end date is the current
                // UTC time. Each is also kept as a local-time string beside its UTC value.
                var startContactDate = DateTimeParser.FromIso8601(parameter.StartContactDate);
                var localStartContactDate = startContactDate.ToLocalTimeString();
                var localEndContactDate = now.ToLocalTimeString();

                // IsFinal is false whenever no response code was given. The end dates are filled
                // only when SetEndContactDate is set, so an open contact keeps both of them null.
                // Building the contact also stops the survey's location capture, and the value
                // that call returns becomes StartContactLocation.
                var firstContact = new Contact()
                {
                    AddressId = parameter.AddressId,
                    SamplingPointId = parameter.SamplingPointId,
                    SurveyId = parameter.SurveyId,
                    InterviewerId = _currentUser.InterviewerId,
                    StartContactDate = startContactDate,
                    LocalStartContactDate = localStartContactDate,
                    ResponseCode = parameter.ResponseCode,
                    IsFinal = IsResponseCodeDefinite(surveyId, parameter.ResponseCode),
                    EndContactDate = parameter.SetEndContactDate ? (DateTime?)now : null,
                    LocalEndContactDate = parameter.SetEndContactDate ? localEndContactDate : null,
                    StartContactLocation = _surveyLocationCapture.StopLocationCapture(parameter.SurveyId),
                };

                // The contact is stored before the address and result are touched, so a later
                // failure leaves it in place.
                _contactsRepository.StoreContact(firstContact, true);
                _addressesRepository.UpdateLastContactDate(firstContact.AddressId, firstContact.SamplingPointId, firstContact.SurveyId, firstContact.StartContactDate);

                // IsIntermediate is the inverse of IsFinal. For example, a null response code
                // gives IsFinal false and so an intermediate result.
                result.IsIntermediate = !firstContact.IsFinal;

                if (!result.IsIntermediate)
                {
                    _logger.WithCustomProperty("SurveyId", result.SurveyId).WithCustomProperty("InterviewId", result.InterviewId).Information("Interview marked as final.");
                }

                // Without a response code, the result keeps its existing Reason.
                if (parameter.ResponseCode != null)
                {
                    result.Reason = parameter.ResponseCode.Value;
                }

                _interviewResultsRepository.UpdateResult(result);

                //If an appointment is stored for the address: erase all date and time appointment fields
                var storedAddress = _addressesRepository.GetAddress(firstContact.AddressId, firstContact.SamplingPointId, firstContact.SurveyId);
                // Only AppointmentDate decides whether the address is rewritten. When it is null,
                // the other three appointment fields are left as they are and UpdateAddress is not
                // called.
                if (storedAddress.AppointmentDate != null)
                {
                    storedAddress.AppointmentDate = null;
                    storedAddress.LocalAppointmentDate = null;
                    storedAddress.AppointmentEndDate = null;
                    storedAddress.LocalAppointmentEndDate = null;
                    _addressesRepository.UpdateAddress(storedAddress);
                }

                // Address paradata is stored and then the result is signed, as the last writes
                // before success is reported.
                _cmdletInvoker.StoreAddressParaData(parameter.AddressId, parameter.SamplingPointId, parameter.SurveyId);

                _cmdletInvoker.SignInterviewResult(surveyId, result.InterviewId); // result.SurveyId == original surveyId

                _logger.WithCustomProperty("AddressId", firstContact.AddressId).Debug("Added contact with for address");

                onComplete(new CommandResult(CommandStatus.OkStatus));
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the caller only sees an Error status carrying
                // its message.
                _logger.Error(ex, "CreateContactCommand exception");
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.Error, ex.Message)));
            }
        }

        /// <summary>
        /// A missing response code counts as non-definite without consulting the manager. Otherwise
        /// the survey's response code manager decides, so null gives false and 5 is passed on as 5.
        /// </summary>
        private bool IsResponseCodeDefinite(string surveyId, int? responseCode)
        {
            if (responseCode == null)
            {
                return false;
            }

            return _responseCodeManager.IsResponseCodeDefinite(surveyId, (int)responseCode);
        }
    }
}
