/*
 * Records when an interview starts by stamping the most recent contact for an address. The cmdlet
 * is found by its definition name and gets typed parameters through CmdletBase<T>, which checks
 * their type before calling Execute here. Execute then checks each id, reads the last contact from
 * the contacts repository, sets its start times and writes the contact back.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System;

    using TordeRia;
    using TordeRia.Utilities;

    using Nfield.Capi.Client.Core.CmdletParameters;
    using Nfield.Capi.Client.Core.Repositories;
    using Nfield.Capi.Client.Core.Utilities;

    [CmdletDefinition("AddInterviewStartTimeToCurrentContact")]
    internal sealed class AddInterviewStartTimeToCurrentContactCmdlet :
        CmdletBase<AddInterviewStartTimeToCurrentContactParameters>
    {
        private readonly IContactsRepository _contactsRepository;

        public AddInterviewStartTimeToCurrentContactCmdlet(IContactsRepository contactsRepository)
        {
            this._contactsRepository = contactsRepository;
        }

        protected override void Execute(AddInterviewStartTimeToCurrentContactParameters parameters)
        {
            // Each id is checked before the repository is touched, so a missing or empty id stops
            // the call before any lookup.
            Ensure.ArgumentNotNull(parameters, "parameters");

            var addressId = parameters.AddressId;
            Ensure.ArgumentNotNullOrEmptyString(addressId, "addressId");

            var samplingPointId = parameters.SamplingPointId;
            Ensure.ArgumentNotNullOrEmptyString(samplingPointId, "samplingPointId");

            var surveyId = parameters.SurveyId;
            Ensure.ArgumentNotNullOrEmptyString(surveyId, "surveyId");

            // get the current contact for this address
            var contact = this._contactsRepository.GetLastContactForAddress(addressId, samplingPointId, surveyId);

            // use UTC for DateTime and also save the local string representation
            var startInterviewDate = DateTime.UtcNow;
            // Both values come from the same UtcNow reading, so the UTC time and its local-time
            // string always describe the same instant.
            var localStartInterviewDate = startInterviewDate.ToLocalTimeString();

            // add the start interview date and save
            contact.StartInterviewDate = startInterviewDate;
            contact.LocalStartInterviewDate = localStartInterviewDate;
            this._contactsRepository.UpdateContact(contact);
        }
    }
}
