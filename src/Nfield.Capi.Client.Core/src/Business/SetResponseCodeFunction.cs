/*
 * Records a response code chosen for an address without an interview being held. Execute writes a
 * contact whose start and end fall on the same UTC moment and updates the address's last contact
 * date. It marks the address's interview result intermediate or not, with the code as reason, and
 * clears any appointment. It then stores address para data and signs the result. Location capture
 * for the survey is stopped, and the location it returns is kept on the contact. Without a
 * response code or an address id, nothing is written and false is returned.
 */
namespace Nfield.Capi.Client.Core.Business
{
    using System;

    using Nfield.Capi.Client.Core.Business.Models;
    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Commands;
    using Nfield.Capi.Client.Core.Commands.Cmdlets;
    using Nfield.Capi.Client.Core.Localization;
    using Nfield.Capi.Client.Core.Repositories;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.Capi.Interviewing.Service.Client;
    using TordeRia.Utilities;

    [Binding(typeof(ISetResponseCodeFunction), Behavior = BindingBehavior.MultiInstance)]
    public class SetResponseCodeFunction : ISetResponseCodeFunction
    {
        #region Fields

        private readonly ISurveyLocationCapture _surveyLocationCapture;

        private readonly IContactsRepository _contactsRepository;

        private readonly IAddressesRepository _addressesRepository;

        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IInterviewResultsRepository _interviewResultsRepository;

        #endregion

        #region Constructors and Destructors

        public SetResponseCodeFunction(
            ISurveyLocationCapture surveyLocationCapture,
            IContactsRepository contactsRepository,
            IAddressesRepository addressesRepository,
            ICmdletInvoker cmdletInvoker,
            IInterviewResultsRepository interviewResultsRepository)
        {
            Ensure.ArgumentNotNull(surveyLocationCapture, "surveyLocationCapture");
            Ensure.ArgumentNotNull(contactsRepository, "contactsRepository");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            this._surveyLocationCapture = surveyLocationCapture;
            this._contactsRepository = contactsRepository;
            this._addressesRepository = addressesRepository;
            this._cmdletInvoker = cmdletInvoker;
            this._interviewResultsRepository = interviewResultsRepository;
        }

        #endregion

        #region Public Methods and Operators

        public bool Execute(AddressIdentifier identifier, SurveyResponseCodeModel responseCode)
        {
            // A null identifier also yields false here, through the null-conditional check.
            if (responseCode != null && identifier?.AddressId != null)
            {
                // One timestamp sets both the start and end contact dates, so the contact has zero
                // length. All interview dates stay null.
                var date = DateTime.UtcNow;
                // StopLocationCapture both ends capture for the survey and supplies the stored
                // location. IsFinal is true only when IsDefinite equals true; any other value
                // gives a non-final contact.
                var newContact = new Contact
                {
                    EndContactDate = date,
                    EndInterviewDate = null,
                    StartContactDate = date,
                    StartInterviewDate = null,
                    LocalStartContactDate = date.ToLocalTimeString(),
                    LocalStartInterviewDate = null,
                    LocalEndContactDate = date.ToLocalTimeString(),
                    LocalEndInterviewDate = null,
                    StartContactLocation =
                        this._surveyLocationCapture.StopLocationCapture(identifier.SurveyId),
                    ResponseCode = responseCode.ResponseCode,
                    AddressId = identifier.AddressId,
                    IsFinal = responseCode.IsDefinite == true,
                    SurveyId = identifier.SurveyId,
                    InterviewerId = identifier.InterviewerId,
                    SamplingPointId = identifier.SamplingPointId
                };

                this._contactsRepository.StoreContact(newContact, true);

                // The contact's own start date is passed, so the address's last contact date
                // matches the stored contact exactly.
                this._addressesRepository.UpdateLastContactDate(newContact.AddressId, newContact.SamplingPointId, newContact.SurveyId, newContact.StartContactDate);

                // The result is found by the address's three ids and changed in place. For
                // example, IsDefinite true gives a final contact and so IsIntermediate false. Its
                // interview id is reused for signing below.
                var interviewResult = this._interviewResultsRepository.FindResultByAddressId(identifier.AddressId, identifier.SamplingPointId, identifier.SurveyId);
                interviewResult.IsIntermediate = !newContact.IsFinal;
                interviewResult.Reason = responseCode.ResponseCode;
                this._interviewResultsRepository.UpdateResult(interviewResult);

                var address = this._addressesRepository.GetAddress(
                    newContact.AddressId,
                    newContact.SamplingPointId,
                    newContact.SurveyId);
                // A response code also ends any pending appointment. The four appointment fields
                // are reset together, and the address is written back only if an appointment was
                // set.
                if (address.AppointmentDate != null)
                {
                    address.AppointmentDate = null;
                    address.LocalAppointmentDate = null;
                    address.AppointmentEndDate = null;
                    address.LocalAppointmentEndDate = null;
                    this._addressesRepository.UpdateAddress(address);
                }

                // Store para data when value of response code changes
                this._cmdletInvoker.StoreAddressParaData(newContact.AddressId, newContact.SamplingPointId, newContact.SurveyId);

                // Signing comes last, after the contact, address, result and para data have all
                // been written.
                this._cmdletInvoker.SignInterviewResult(newContact.SurveyId, interviewResult.InterviewId);

                return true;
            }

            return false;
        }

        #endregion
    }
}
